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
        // Sorted by name so the check does not depend on the order in which Harmony reports
        // patched methods; 13 are expected.
        string[] patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
        Assert.Equal(new[] { "Character.Awake", "EnvMan.FixedUpdate", "InventoryGui.Show", "Localization.SetupLanguage", "Minimap.Update", "ObjectDB.Awake", "Piece.SetCreator", "PrivateArea.CheckAccess", "PrivateArea.Interact", "Terminal.TryRunCommand", "TombStone.Interact", "WearNTear.Damage", "ZNet.RPC_PeerInfo" }, patched);
        // The stub starts the buffer at 65536, so 524288 is eight times that.
        Assert.Equal(524288, ZSocket.m_maxRecvBuffer);
        Assert.True(ValhallaCorePlugin.IsAdminUser(World.AdminId));
    }

    [Fact]
    public void AdminListIsReadAgainAfterThirtySecondsOfFrames()
    {
        World.Server();
        // Thirty seconds pass before the file is rewritten; the next 29 s leave the new entries
        // unread, and the 1 s frame that reaches 60 s loads them.
        Engine.Frame(30f);
        File.WriteAllLines(Path.Combine(World.SaveDir, "adminlist.txt"), new[] { World.AdminId, "  Steam_111  ", "", "// 222", "333" });
        Engine.Frame(29f);
        Assert.False(ValhallaCorePlugin.IsAdminUser("111"));
        Engine.Frame(1f);
        Assert.True(ValhallaCorePlugin.IsAdminUser("111"));
        // The entries show the rules: surrounding spaces are trimmed, the Steam_ prefix may be
        // given or left off on either side, and a line starting with // or an empty line adds no
        // admin.
        Assert.True(ValhallaCorePlugin.IsAdminUser("Steam_111"));
        Assert.True(ValhallaCorePlugin.IsAdminUser("Steam_333"));
        Assert.False(ValhallaCorePlugin.IsAdminUser("222"));
        Assert.False(ValhallaCorePlugin.IsAdminUser(""));
    }

    [Fact]
    public void AdminIsTheAdminListedPeerOnADedicatedServerAndTheHostOtherwise()
    {
        var (admin, viking) = World.Server();
        Assert.True(ValhallaCorePlugin.IsAdminPlayer(admin));
        Assert.False(ValhallaCorePlugin.IsAdminPlayer(viking));
        // The constructor replaces ZNet.instance, so this makes the server a non-dedicated host,
        // where the second player counts as admin.
        new ZNet(true, false);
        Assert.True(ValhallaCorePlugin.IsAdminPlayer(viking));
    }

    [Fact]
    public void WardSetByAnAdminIsMarkedAsAdminWard()
    {
        var (admin, viking) = World.Server();
        Assert.True(World.IsAdminWard(World.Ward(Vector3.zero, admin)));
        Assert.False(World.IsAdminWard(World.Ward(new Vector3(50f, 0f, 0f), viking)));
    }

    [Fact]
    public void AdminWardAndPiecesInsideItTakeNoDamage()
    {
        var (admin, _) = World.Server();
        WearNTear ward = World.Ward(Vector3.zero, admin).GetComponent<WearNTear>();
        WearNTear inside = World.Spawn<WearNTear>(new Vector3(5f, 0f, 0f));
        WearNTear outside = World.Spawn<WearNTear>(new Vector3(50f, 0f, 0f));
        // Each piece takes a 30-point hit: the admin ward and the piece 5 units from it stay at
        // 100, and the piece 50 units away drops to 100 - 30 = 70.
        foreach (WearNTear piece in new[] { ward, inside, outside })
        {
            piece.Damage(new HitData { m_damage = { m_damage = 30f } });
        }
        Assert.Equal(100f, ward.m_health);
        Assert.Equal(100f, inside.m_health);
        Assert.Equal(70f, outside.m_health);
    }

    [Fact]
    public void AdminMayAccessAnothersWard()
    {
        var (admin, viking) = World.Server();
        Player builder = Host.Join("Steam_3", Vector3.zero);
        builder.m_playerID = 3L;
        World.Ward(new Vector3(100f, 0f, 0f), builder);
        Player.m_localPlayer = admin;
        // The point lies 2 units from the builder's ward; the second player, whose ID is not the
        // builder's 3, is refused, while the admin is let in.
        Assert.True(PrivateArea.CheckAccess(new Vector3(102f, 0f, 0f), 0f, true, false));
        Player.m_localPlayer = viking;
        Assert.False(PrivateArea.CheckAccess(new Vector3(102f, 0f, 0f), 0f, true, false));
    }

    [Fact]
    public void NonAdminPeerGetsACharacterFolder()
    {
        World.Server();
        string characters = Path.Combine(World.SaveDir, "ValhallaData", "characters");
        // A folder is expected for the second player's account number and none for the admin's.
        Assert.True(Directory.Exists(Path.Combine(characters, "76561190000000002")));
        Assert.False(Directory.Exists(Path.Combine(characters, "76561190000000001")));
    }

    [Fact]
    public void CheatCommandsOfNonAdminsAreRefused()
    {
        var (admin, viking) = World.Server();
        Terminal terminal = new Terminal();
        Player.m_localPlayer = viking;
        foreach (string command in new[] { "god", "  SPAWN Troll 2 ", "devcommands" })
        {
            terminal.TryRunCommand(command);
            // Leading spaces, upper case and arguments do not keep a cheat command from being
            // refused.
            Assert.Equal("<color=red><b>Nincs admin jogosultságod ehhez a parancshoz!</b></color>", MessageHud.instance.m_messageText);
        }
        terminal.TryRunCommand("help");
        Player.m_localPlayer = admin;
        terminal.TryRunCommand("god");
        // The stub's TryRunCommand adds every command it runs to the buffer, so finding only help
        // and the admin's god there shows the refused commands never ran.
        Assert.Equal(new[] { "help", "god" }, terminal.m_chatBuffer);
    }

    [Fact]
    public void UnstuckLiftsThePlayerAfterThreeSeconds()
    {
        var (_, viking) = World.Server();
        Player.m_localPlayer = viking;
        foreach (string command in new[] { "unstuck", "/unstuck" })
        {
            float height = viking.transform.position.y;
            new Terminal().TryRunCommand(command);
            Assert.Contains("yellow", MessageHud.instance.m_messageText);
            // After 2 s of frames the player has not moved; the third second lifts it by 2.5 units
            // and the message turns green.
            Engine.Frame(2f);
            Assert.Equal(height, viking.transform.position.y);
            Engine.Frame(1f);
            Assert.Equal(height + 2.5f, viking.transform.position.y);
            Assert.Contains("green", MessageHud.instance.m_messageText);
        }
    }

    [Fact]
    public void TombstoneOfAnotherPlayerRefusesNonAdmins()
    {
        var (admin, viking) = World.Server();
        TombStone others = World.Spawn<TombStone>(Vector3.zero);
        // The playerID value marks the tombstone's owner: 2 stands for the second player's own, 7
        // for someone else's.
        others.GetComponent<ZNetView>().GetZDO().Set("playerID", 7L);
        TombStone own = World.Spawn<TombStone>(Vector3.zero);
        own.GetComponent<ZNetView>().GetZDO().Set("playerID", 2L);
        Assert.False(others.Interact(viking, false, false));
        Assert.Contains("red", MessageHud.instance.m_messageText);
        Assert.True(own.Interact(viking, false, false));
        Assert.True(others.Interact(admin, false, false));
        // With protection off, the second player can open the tombstone that was refused before.
        ValhallaCorePlugin.TombstoneProtectionEnabled = false;
        Assert.True(others.Interact(viking, false, false));
    }

    [Fact]
    public void OpeningTheInventoryAtAStationPressesRepairOnce()
    {
        var (_, viking) = World.Server();
        Player.m_localPlayer = viking;
        InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        int presses = 0;
        gui.m_repairButton.onClick.AddListener(() => presses++);
        // Without a station nothing is pressed; the one press counted comes from the Show after
        // the station is set, while a disabled setting or a non-interactable button adds none.
        gui.Show(null);
        viking.m_currentStation = World.Spawn<CraftingStation>(Vector3.zero);
        gui.Show(null);
        Assert.Equal(1, presses);
        ValhallaCorePlugin.AutoRepairEnabled = false;
        gui.Show(null);
        ValhallaCorePlugin.AutoRepairEnabled = true;
        gui.m_repairButton.interactable = false;
        gui.Show(null);
        Assert.Equal(1, presses);
    }

    [Fact]
    public void StackableItemsStackTwiceAsHighAndWeighLess()
    {
        World.Server();
        ItemDrop wood = new GameObject("Wood").AddComponent<ItemDrop>();
        wood.m_itemData.m_shared.m_maxStackSize = 25;
        wood.m_itemData.m_shared.m_weight = 2f;
        ItemDrop sword = new GameObject("Sword").AddComponent<ItemDrop>();
        // A second world load in the same session wakes a new ObjectDB over the same items.
        for (int load = 0; load < 2; load++)
        {
            GameObject db = new GameObject("ObjectDB");
            // The object is inactive while ObjectDB is added, so its Awake waits until the items
            // are in place; SetActive(true) then wakes it.
            db.SetActive(false);
            db.AddComponent<ObjectDB>().m_items.AddRange(new[] { wood.gameObject, sword.gameObject });
            db.SetActive(true);
            // Both loads expect 25 × 2 = 50 and 2 × 0.8 = 1.6, so the change must not compound:
            // scaling twice would give 100 and 1.28.
            Assert.Equal(50, wood.m_itemData.m_shared.m_maxStackSize);
            Assert.Equal(1.6f, wood.m_itemData.m_shared.m_weight, 5);
        }
        // The sword, whose stack size is 1, keeps both its stack size and its weight.
        Assert.Equal(1, sword.m_itemData.m_shared.m_maxStackSize);
        Assert.Equal(1f, sword.m_itemData.m_shared.m_weight);
    }

    [Fact]
    public void BossHealthGrowsWithThePlayersNearby()
    {
        World.Server();
        Character Wake(string name, Vector3 position)
        {
            GameObject gameObject = new GameObject(name);
            // Inactive until health is set; on activation the ZNetView, added first, wakes and
            // makes its ZDO before Character does.
            gameObject.SetActive(false);
            gameObject.transform.position = position;
            gameObject.AddComponent<ZNetView>();
            Character character = gameObject.AddComponent<Character>();
            character.m_health = 500f;
            gameObject.SetActive(true);
            return character;
        }
        Character boss = Wake("Eikthyr(Clone)", new Vector3(0f, 0f, 60f));
        // Eikthyr's 500 is expected as 750 here; health follows max health because no health is
        // stored yet.
        Assert.Equal(750f, boss.GetMaxHealth());
        Assert.Equal(750f, boss.GetHealth());
        // The boss's zone unloads and loads again while the boss lives, wounded.
        boss.SetHealth(600f);
        UnityEngine.Object.Destroy(boss.gameObject);
        // The destroyed boss's components are still readable in the stub; handing its ZDO to the
        // next ZNetView makes the new boss read the stored 750 and 600, which must not be raised
        // again.
        ZNetView.m_loadZDO = boss.GetComponent<ZNetView>().GetZDO();
        boss = Wake("Eikthyr(Clone)", new Vector3(0f, 0f, 60f));
        Assert.Equal(750f, boss.GetMaxHealth());
        Assert.Equal(600f, boss.GetHealth());
        // A boss 500 units away and a non-boss at the origin keep their 500.
        Assert.Equal(500f, Wake("gd_king(Clone)", new Vector3(500f, 0f, 0f)).GetMaxHealth());
        Assert.Equal(500f, Wake("Greyling(Clone)", Vector3.zero).GetMaxHealth());
    }

    [Fact]
    public void OpenLargeMapShowsTheRaidCountdown()
    {
        World.Server();
        Minimap minimap = new GameObject("Minimap").AddComponent<Minimap>();
        minimap.m_largeMapOpen = true;
        ValhallaCorePlugin.IsRaidCountdown = true;
        // After the 1 s frame 124 s remain, shown as 02:04.
        ValhallaCorePlugin.RaidTargetTime = Time.time + 125f;
        Engine.Frame(1f);
        Text text = UnityEngine.Object.FindObjectsOfType<Text>().Single();
        Assert.Equal("⚔️ VILÁG BOSS OSTROM KEZDETÉIG: 02:04\n📍 Helyszín: Rétvidék (Eikthyr)", text.text);
        ValhallaCorePlugin.IsRaidCountdown = false;
        ValhallaCorePlugin.IsRaidActive = true;
        Engine.Frame(1f);
        Assert.StartsWith("⚔️ A BOSS MEGJELENT!", text.text);
        minimap.m_largeMapOpen = false;
        Engine.Frame(1f);
        // Closing the map hides the text, and an open map with neither countdown nor raid keeps it
        // hidden.
        Assert.False(text.gameObject.activeSelf);
        minimap.m_largeMapOpen = true;
        ValhallaCorePlugin.IsRaidActive = false;
        Engine.Frame(1f);
        Assert.False(text.gameObject.activeSelf);
    }

    [Fact]
    public void GroundJanitorClearsLitterOutsideAdminWards()
    {
        var (admin, _) = World.Server();
        World.Ward(new Vector3(300f, 0f, 0f), admin);
        ItemDrop Drop(string name, float x)
        {
            ItemDrop item = World.Spawn<ItemDrop>(new Vector3(x, 0f, 0f));
            item.m_itemData.m_shared.m_name = name;
            return item;
        }
        ItemDrop[] litter = { Drop("$item_stone", 400f), Drop("$item_wood", 400f), Drop("$item_resin", 400f), Drop("$item_dandelion", 400f) };
        ItemDrop[] kept = { Drop("$item_stone", 305f), Drop("$item_coins", 400f) };
        // One 600 s frame: stone, wood, resin and dandelion at 400 are removed, while a stone 5
        // units from the admin ward and the coins stay; the comparison follows the live objects'
        // order.
        Engine.Frame(600f);
        Assert.Equal(kept, UnityEngine.Object.FindObjectsOfType<ItemDrop>());
    }

    [Fact]
    public void NightIsSkippedWhenHalfTheReadyPlayersAreInBed()
    {
        var (_, viking) = World.Server();
        EnvMan env = new GameObject("EnvMan").AddComponent<EnvMan>();
        viking.GetComponent<ZNetView>().GetZDO().Set("inBed", true);
        ZNetPeer joining = new ZNetPeer(new ZSocket("Steam_4")) { m_characterID = World.Spawn<Character>(Vector3.zero).GetComponent<ZNetView>().GetZDO().m_uid };
        ZNet.instance.GetPeers().Add(joining);
        // The joining peer has sent no info, so it is not ready; with the viking in bed the night
        // is skipped, matching SkipToMorning from under 1200 s: (0 + 1.25) × 1200 = 1500.
        Engine.Frame(1f);
        Assert.Equal(1500.0, env.m_totalSeconds);
        Host.Join("Steam_3", Vector3.zero);
        ZDOMan.instance.GetZDO(joining.m_characterID).Set("inBed", true);
        // A third ready player joins awake, so the beds fall below half even though the unready
        // peer's character is now in bed, and time only moves on by 1 s.
        Engine.Frame(1f);
        Assert.Equal(1501.0, env.m_totalSeconds);
        // The new ZNet replaces the instance with an empty peer list and is not a server, so even
        // a lone player in bed skips nothing.
        new ZNet(false, false);
        Host.Join("Steam_5", Vector3.zero).GetComponent<ZNetView>().GetZDO().Set("inBed", true);
        Engine.Frame(1f);
        Assert.Equal(1502.0, env.m_totalSeconds);
    }

    [Fact]
    public void TranslationFilesAddTheirWordsToTheGame()
    {
        World.Server();
        string folder = Path.Combine(BepInEx.Paths.ConfigPath, "ValhallaTranslations");
        Directory.CreateDirectory(Path.Combine(folder, "hu"));
        File.WriteAllText(Path.Combine(folder, "raid.json"), "{\"raid_title\": \"Világ boss ostrom\", \"quote\": \"Mondd: \\\"Skål!\\\"\"}");
        File.WriteAllText(Path.Combine(folder, "hu", "more.json"), "{\n  \"lines\" : \"a\\\\b\\nc \\u00e1\"\n}");
        Localization localization = new Localization();
        localization.SetupLanguage("Hungarian");
        Assert.Equal("Világ boss ostrom", localization.Localize("$raid_title"));
        Assert.Equal("Mondd: \"Skål!\"", localization.Localize("$quote"));
        Assert.Equal("a\\b\nc á", localization.Localize("$lines"));
        Directory.Delete(folder, true);
        // Words are loaded into each Localization at SetupLanguage, so a new one after the folder
        // is deleted has none and returns the key text unchanged.
        localization = new Localization();
        localization.SetupLanguage("Hungarian");
        Assert.Equal("$raid_title", localization.Localize("$raid_title"));
    }
}
