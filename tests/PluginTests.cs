using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using ValhallaServerCore;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadedPluginPatchesTheGameAndRaisesTheReceiveBuffer()
    {
        World.Server();
        string[] patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "Character.Awake", "EnvMan.FixedUpdate", "InventoryGui.Show", "Localization.SetupLanguage", "Minimap.Update", "ObjectDB.Awake", "Piece.SetCreator", "PrivateArea.CheckAccess", "PrivateArea.Interact", "Terminal.TryRunCommand", "TombStone.Interact", "WearNTear.Damage", "ZNet.RPC_PeerInfo" }, patched);
        Assert.Equal(524288, ZSocket.m_maxRecvBuffer);
        Assert.True(ValhallaCorePlugin.IsAdminUser(World.AdminId));
    }
}
