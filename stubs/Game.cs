// Stand-in for the game's own classes: plain versions of just what the plugin and its host call, so that the
// plugin runs here. The methods the plugin patches keep the game's parameter names and are never inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Game-side state is shared through statics: the MessageHud and ZNet constructors and ObjectDB's
/// Awake each store their object as the class's instance, and ZDOMan.instance keeps the ZDO of
/// every woken ZNetView by uid. A ZNetView, on waking, takes up ZNetView.m_loadZDO if it is set or
/// else makes a ZDO numbered one past the count of known ZDOs, so the first is 1. Character reads
/// and writes max health and health through that ZDO, with m_health as the fallback maximum.
/// RPC_PeerInfo finds the peer by its ZRpc and reads the character's uid from the ZPackage queue in
/// the order it was written. PrivateArea keeps a static list of woken wards, which CheckAccess
/// scans against the local player's ID, 0 when there is none.
/// </summary>
public static class FileHelpers
{
    public enum FileSource
    {
        Global
    }
}

public static class Utils
{
    public static string m_saveDataPath;
    public static string GetSaveDataPath(FileHelpers.FileSource fileSource) => m_saveDataPath;
}

public class MessageHud
{
    public static MessageHud instance;
    public string m_messageText;

    public enum MessageType
    {
        Center
    }

    public MessageHud() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount, Sprite icon, bool insertFront, bool localize)
    {
        m_messageText = text;
        Console.WriteLine($"[{type}] {text}");
    }
}

// A character's health lives in its ZDO, so it outlasts a zone that unloads and loads the character again.
public class Character : MonoBehaviour
{
    public float m_health = 10f;
    private ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => m_nview = GetComponent<ZNetView>();

    public float GetMaxHealth() => m_nview.GetZDO().GetFloat("max_health", m_health);
    public void SetMaxHealth(float health) => m_nview.GetZDO().Set("max_health", health);
    public float GetHealth() => m_nview.GetZDO().GetFloat("health", GetMaxHealth());
    public void SetHealth(float health) => m_nview.GetZDO().Set("health", health);
}

public class Humanoid : Character
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    public long m_playerID;
    public CraftingStation m_currentStation;

    public long GetPlayerID() => m_playerID;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public void Message(MessageHud.MessageType type, string msg, int amount, Sprite icon) => MessageHud.instance.ShowMessage(type, msg, amount, icon, false, true);

    public void TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
    }

    public static int GetPlayersInRangeXZ(Vector3 point, float range)
    {
        return UnityEngine.Object.FindObjectsOfType<Player>().Count(p => Vector3.Distance(new Vector3(p.transform.position.x, 0f, p.transform.position.z), new Vector3(point.x, 0f, point.z)) <= range);
    }
}

public class ZNet
{
    public static ZNet instance;
    private readonly bool m_isServer;
    private readonly bool m_dedicated;
    private readonly List<ZNetPeer> m_peers = new List<ZNetPeer>();

    public ZNet(bool isServer, bool dedicated)
    {
        m_isServer = isServer;
        m_dedicated = dedicated;
        instance = this;
    }

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_dedicated;
    public List<ZNetPeer> GetPeers() => m_peers;

    // A joining peer's info names its character; the peer is ready from then on.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_PeerInfo(ZRpc rpc, ZPackage pkg)
    {
        ZNetPeer peer = m_peers.First(p => p.m_rpc == rpc);
        peer.m_characterID = pkg.ReadLong();
        peer.m_ready = true;
    }
}

public class ZNetPeer
{
    public ZRpc m_rpc = new ZRpc();
    public ZSocket m_socket;
    public long m_characterID;
    public bool m_ready;

    public ZNetPeer(ZSocket socket) => m_socket = socket;
    public bool IsReady() => m_ready;
}

public class ZRpc
{
}

public class ZPackage
{
    private readonly Queue<long> m_data = new Queue<long>();
    public void Write(long data) => m_data.Enqueue(data);
    public long ReadLong() => m_data.Dequeue();
}

public class ZSocket
{
    public static int m_maxRecvBuffer = 65536;
    private readonly string m_hostName;

    public ZSocket(string hostName) => m_hostName = hostName;
    public string GetHostName() => m_hostName;
}

public class ZDO
{
    public long m_uid;
    public bool m_owned;
    private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

    public void Set(string name, object value) => m_values[name] = value;
    public bool GetBool(string name, bool defaultValue) => m_values.TryGetValue(name, out object value) ? (bool)value : defaultValue;
    public long GetLong(string name, long defaultValue) => m_values.TryGetValue(name, out object value) ? (long)value : defaultValue;
    public float GetFloat(string name, float defaultValue) => m_values.TryGetValue(name, out object value) ? (float)value : defaultValue;
}

public class ZDOMan
{
    public static ZDOMan instance = new ZDOMan();
    internal readonly Dictionary<long, ZDO> m_objectsByID = new Dictionary<long, ZDO>();

    public ZDO GetZDO(long id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
}

public class ZNetView : MonoBehaviour
{
    // Set where a zone loads an object again: the next ZNetView to wake takes up this ZDO instead of a new one.
    public static ZDO m_loadZDO;
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = m_loadZDO ?? new ZDO { m_uid = ZDOMan.instance.m_objectsByID.Count + 1 };
        m_loadZDO = null;
        ZDOMan.instance.m_objectsByID[m_zdo.m_uid] = m_zdo;
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public void ClaimOwnership() => m_zdo.m_owned = true;
    public void Destroy() => UnityEngine.Object.Destroy(gameObject);
}

public class Piece : MonoBehaviour
{
    private long m_creator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long creator) => m_creator = creator;

    public long GetCreator() => m_creator;
}

public class PrivateArea : MonoBehaviour
{
    private static List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 10f;
    private bool m_enabled = true;

    private void Awake() => m_allAreas.Add(this);
    private void OnDestroy() => m_allAreas.Remove(this);

    // False where the point lies inside an enabled ward that the local player did not build.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool CheckAccess(Vector3 point, float radius, bool flash, bool wardCheck)
    {
        long playerID = Player.m_localPlayer != null ? Player.m_localPlayer.GetPlayerID() : 0L;
        return !m_allAreas.Any(area => area.m_enabled && Vector3.Distance(area.transform.position, point) <= area.m_radius + radius && area.GetComponent<Piece>().GetCreator() != playerID);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid human, bool hold, bool alt)
    {
        m_enabled = !m_enabled;
        return true;
    }
}

public struct DamageTypes
{
    public float m_damage;
}

public class HitData
{
    public DamageTypes m_damage;
    public void ApplyModifier(float multiplier) => m_damage.m_damage *= multiplier;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Damage(HitData hit)
    {
        m_health -= hit.m_damage.m_damage;
        if (m_health <= 0f) GetComponent<ZNetView>().Destroy();
    }
}

public class TombStone : MonoBehaviour
{
    public List<ItemDrop.ItemData> m_items = new List<ItemDrop.ItemData>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid character, bool hold, bool alt)
    {
        character.m_inventory.AddRange(m_items);
        m_items.Clear();
        return true;
    }
}

public class Container : MonoBehaviour
{
}

public class CraftingStation : MonoBehaviour
{
}

public class InventoryGui : MonoBehaviour
{
    public Button m_repairButton;
    private Container m_currentContainer;

    private void Awake()
    {
        m_repairButton = gameObject.AddComponent<Button>();
        m_repairButton.onClick.AddListener(OnRepairPressed);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container) => m_currentContainer = container;

    // Repairs the worn items of the local player.
    private void OnRepairPressed()
    {
        foreach (ItemDrop.ItemData item in Player.m_localPlayer.m_inventory)
        {
            item.m_durability = item.m_shared.m_maxDurability;
        }
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public float m_durability = 100f;

        public class SharedData
        {
            public string m_name;
            public int m_maxStackSize = 1;
            public float m_weight = 1f;
            public float m_maxDurability = 100f;
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() => instance = this;
}

// Keeps the world's time in seconds; a day is m_dayLengthSec long and its morning starts a quarter in.
public class EnvMan : MonoBehaviour
{
    public float m_dayLengthSec = 1200f;
    public double m_totalSeconds;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate() => m_totalSeconds += Time.deltaTime;

    public void SkipToMorning() => m_totalSeconds = (Math.Floor(m_totalSeconds / m_dayLengthSec) + 1.25) * m_dayLengthSec;
}

public class Minimap : MonoBehaviour
{
    public GameObject m_largeRoot;
    public bool m_largeMapOpen;

    private void Awake()
    {
        m_largeRoot = new GameObject("large");
        m_largeRoot.transform.SetParent(transform, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() => m_largeRoot.SetActive(m_largeMapOpen);
}

public class Localization
{
    private string m_language;
    private readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupLanguage(string language) => m_language = language;

    public void AddWord(string key, string text) => m_words[key] = text;

    // The game's text for a $key, or the text itself where there is none.
    public string Localize(string text) => text.StartsWith("$") && m_words.TryGetValue(text.Substring(1), out string word) ? word : text;
}

public class Terminal
{
    public List<string> m_chatBuffer = new List<string>();

    // Runs the command: here it goes to the terminal's buffer, as the game echoes it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text)
    {
        m_chatBuffer.Add(text);
        Console.WriteLine("> " + text);
    }
}
