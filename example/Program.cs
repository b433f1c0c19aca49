// The host's part: what the mod loader and the game do around the plugin, then one short run of it.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

public static class Host
{
    // As the mod loader does: the class marked [BepInPlugin] goes onto a new GameObject, and its Awake runs.
    public static MonoBehaviour LoadPlugin()
    {
        Type type = Assembly.Load("ValhallaCore").GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
        return (MonoBehaviour)new GameObject(type.Name).AddComponent(type);
    }

    // As the game does: a dedicated server whose save folder holds adminlist.txt.
    public static void StartServer(string saveDataPath, params string[] admins)
    {
        Directory.CreateDirectory(saveDataPath);
        File.WriteAllLines(Path.Combine(saveDataPath, "adminlist.txt"), admins);
        Utils.m_saveDataPath = saveDataPath;
        Paths.ConfigPath = Path.Combine(saveDataPath, "config");
        new MessageHud();
        new ZNet(true, true);
    }

    // A peer joins with its account's host name and sends the info that names its character.
    public static Player Join(string hostName, Vector3 position)
    {
        GameObject gameObject = new GameObject("Player");
        gameObject.transform.position = position;
        ZNetView netView = gameObject.AddComponent<ZNetView>();
        ZNetPeer peer = new ZNetPeer(new ZSocket(hostName));
        ZNet.instance.GetPeers().Add(peer);
        ZPackage pkg = new ZPackage();
        pkg.Write(netView.GetZDO().m_uid);
        ZNet.instance.RPC_PeerInfo(peer.m_rpc, pkg);
        return gameObject.AddComponent<Player>();
    }
}

public static class Program
{
    public static void Main()
    {
        Host.StartServer(Path.Combine(Path.GetTempPath(), "valhalla-example"), "Steam_76561190000000001");
        Host.LoadPlugin();
        Host.Join("Steam_76561190000000001", Vector3.zero);
        Player viking = Host.Join("Steam_76561190000000002", new Vector3(20f, 3f, 5f));
        Player.m_localPlayer = viking;
        Terminal terminal = new Terminal();
        terminal.TryRunCommand("god");
        terminal.TryRunCommand("/unstuck");
        float height = viking.transform.position.y;
        while (viking.transform.position.y == height)
        {
            Engine.Frame(0.5f);
        }
        Console.WriteLine($"The other player stood at height {height}, now at {viking.transform.position.y}.");
    }
}
