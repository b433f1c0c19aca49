using System;
using System.IO;
using UnityEngine;
using ValhallaServerCore;
using Xunit;

// The patches and the game's statics are process-wide: tests run one at a time, and the plugin is added once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class World
{
    public const string AdminId = "Steam_76561190000000001";
    public const string VikingId = "Steam_76561190000000002";
    public static readonly string SaveDir = Path.Combine(Path.GetTempPath(), "valhalla-tests-" + Guid.NewGuid().ToString("N"));
    public static readonly MonoBehaviour Plugin;

    static World()
    {
        Host.StartServer(SaveDir, AdminId);
        Plugin = Host.LoadPlugin();
    }

    // A fresh dedicated server, its world emptied but for the plugin, with the admin (id 1) and another player (id 2).
    public static (Player admin, Player viking) Server()
    {
        foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
        {
            if (transform.gameObject != Plugin.gameObject) UnityEngine.Object.Destroy(transform.gameObject);
        }
        ValhallaCorePlugin.AutoRepairEnabled = ValhallaCorePlugin.TombstoneProtectionEnabled = true;
        ValhallaCorePlugin.IsRaidActive = ValhallaCorePlugin.IsRaidCountdown = false;
        Host.StartServer(SaveDir, AdminId);
        Player admin = Host.Join(AdminId, Vector3.zero);
        Player viking = Host.Join(VikingId, new Vector3(5f, 0f, 5f));
        admin.m_playerID = 1L;
        viking.m_playerID = 2L;
        return (admin, viking);
    }

    public static T Spawn<T>(Vector3 position) where T : Component
    {
        GameObject gameObject = new GameObject(typeof(T).Name);
        gameObject.transform.position = position;
        gameObject.AddComponent<ZNetView>();
        return gameObject.AddComponent<T>();
    }

    // A ward whose creator is set while its builder is the local player.
    public static PrivateArea Ward(Vector3 position, Player builder)
    {
        Player.m_localPlayer = builder;
        Piece piece = Spawn<Piece>(position);
        PrivateArea ward = piece.gameObject.AddComponent<PrivateArea>();
        piece.gameObject.AddComponent<WearNTear>();
        piece.SetCreator(builder.GetPlayerID());
        return ward;
    }

    public static bool IsAdminWard(Component component) => component.GetComponent<ZNetView>().GetZDO().GetBool("Valhalla_AdminWard", false);
}
