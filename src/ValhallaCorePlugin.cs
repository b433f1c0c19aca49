using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using Text = UnityEngine.UI.Text;
using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;

namespace ValhallaServerCore
{
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class ValhallaCorePlugin : BaseUnityPlugin
    {
        public const string ModGUID = "hu.valhalla.server.core";
        public const string ModName = "ValhallaCore Master Engine";
        public const string ModVersion = "1.0.0";

        /// <summary>
        /// Instance is kept so static code can start coroutines on the plugin.
        /// </summary>
        public static ValhallaCorePlugin Instance;
        public static Harmony HarmonyInstance;

        private float _adminCheckTimer = 0f;
        private float _janitorTimer = 0f;

        // === GLOBAL SETTINGS VARIABLES ===
        public static int MaxCharactersPerAccount = 5;
        public static float StackMultiplier = 2f;
        public static float WeightMultiplier = 0.8f;
        public static float SleepPercentageRequired = 0.5f;
        public static bool AutoRepairEnabled = true;
        public static bool TombstoneProtectionEnabled = true;
        public static bool DiscordGatewayEnabled = false;

        public static HashSet<string> AdminSteamIDs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private static System.Reflection.FieldInfo _allAreasField = typeof(PrivateArea).GetField("m_allAreas", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        // === DYNAMIC WORLD BOSS RAID TRACKERS ===
        public static bool IsRaidActive = false;
        public static bool IsRaidCountdown = false;
        public static float RaidTargetTime = 0f;
        public static string RaidBossName = "Eikthyr";
        public static Vector3 RaidLocation = Vector3.zero;
        public static string RaidLocationBiome = "Rétvidék";

        void Awake()
        {
            Instance = this;

            LoadAdminList();

            // The Harmony id is the plugin GUID, so these patches are grouped under it.
            HarmonyInstance = new Harmony(ModGUID);
            HarmonyInstance.PatchAll();

            ApplyNetworkBufferOptimization();

            Logger.LogInfo($"[ValhallaCore] v{ModVersion} betöltve! 9 alrendszer aktív (Admin Ward, 5 Karakter, Sírkővédelem, Raid Motor, Auto-Repair, Stack 2x).");
        }

        void Update()
        {
            _adminCheckTimer += Time.deltaTime;
            // The admin list is reloaded every 30 seconds, so edits to adminlist.txt apply without
            // a restart.
            if (_adminCheckTimer >= 30f)
            {
                _adminCheckTimer = 0f;
                LoadAdminList();
            }

            // Ground Janitor: 10 percenként eltakarítja a földön heverő követ, fát, gyantát és pitypangot
            _janitorTimer += Time.deltaTime;
            // The janitor runs every 600 seconds, that is 10 minutes.
            if (_janitorTimer >= 600f)
            {
                _janitorTimer = 0f;
                RunGroundJanitor();
            }
        }

        public static void LoadAdminList()
        {
            try
            {
                // adminlist.txt is read from the global save data folder. Lines starting with //
                // are skipped as comments.
                string path = Path.Combine(Utils.GetSaveDataPath(FileHelpers.FileSource.Global), "adminlist.txt");
                if (File.Exists(path))
                {
                    string[] lines = File.ReadAllLines(path);
                    HashSet<string> loaded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        string id = lines[i].Trim();
                        if (!string.IsNullOrEmpty(id) && !id.StartsWith("//"))
                        {
                            // Each ID is stored both bare and with the "Steam_" prefix, so a
                            // lookup matches either spelling. A line "Steam_123" or "123" adds
                            // both "123" and "Steam_123".
                            loaded.Add(id.Replace("Steam_", ""));
                            loaded.Add("Steam_" + id.Replace("Steam_", ""));
                        }
                    }
                    // The whole set is swapped in only after the file has been read in full. A
                    // missing file or a read error leaves the previous admin list in place.
                    AdminSteamIDs = loaded;
                }
            }
            catch { }
        }

        public static bool IsAdminUser(string steamId)
        {
            // A null or empty ID is never admin.
            if (string.IsNullOrEmpty(steamId)) return false;
            string cleanId = steamId.Replace("Steam_", "");
            return AdminSteamIDs.Contains(cleanId) || AdminSteamIDs.Contains("Steam_" + cleanId);
        }

        public static bool IsAdminPlayer(Player player)
        {
            if (player == null) return false;
            if (ZNet.instance == null) return false;
            // The host of a non-dedicated server is always treated as admin, without checking the
            // list.
            if (ZNet.instance.IsServer() && !ZNet.instance.IsDedicated()) return true;

            string steamId = GetPlayerSteamId(player);
            return IsAdminUser(steamId);
        }

        public static string GetPlayerSteamId(Player player)
        {
            if (player == null) return "";
            ZNetView netView = player.GetComponent<ZNetView>();
            if (netView == null || netView.GetZDO() == null) return "";

            if (ZNet.instance != null)
            {
                var peers = ZNet.instance.GetPeers();
                for (int i = 0; i < peers.Count; i++)
                {
                    ZNetPeer peer = peers[i];
                    // Players are matched to peers by character ZDO id. When no peer matches, this
                    // returns "", and IsAdminUser treats that as non-admin.
                    if (peer.m_characterID == netView.GetZDO().m_uid)
                    {
                        return peer.m_socket.GetHostName();
                    }
                }
            }
            return "";
        }

        public static void ApplyNetworkBufferOptimization()
        {
            try
            {
                var recvField = typeof(ZSocket).GetField("m_maxRecvBuffer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
                // 524288 bytes is 512 KiB. The field is static, so it is written with a null
                // target.
                if (recvField != null) recvField.SetValue(null, 524288);
            }
            catch { }
        }

        /// <summary>
        /// This runs only on the server and scans every loaded ItemDrop in the scene.
        /// </summary>
        public static void RunGroundJanitor()
        {
            if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
            try
            {
                int cleaned = 0;
                ItemDrop[] items = UnityEngine.Object.FindObjectsOfType<ItemDrop>();
                for (int i = 0; i < items.Length; i++)
                {
                    ItemDrop item = items[i];
                    if (item == null || item.gameObject == null) continue;
                    ZNetView netView = item.GetComponent<ZNetView>();
                    if (netView == null || !netView.IsValid()) continue;

                    if (item.m_itemData != null && item.m_itemData.m_shared != null)
                    {
                        string itemName = item.m_itemData.m_shared.m_name;
                        // These are compared as localization tokens rather than display names, so
                        // the match holds in every language.
                        if (itemName == "$item_stone" || itemName == "$item_wood" || itemName == "$item_resin" || itemName == "$item_dandelion")
                        {
                            // Drops lying inside an admin ward are never removed.
                            if (!IsInsideAdminWard(item.transform.position))
                            {
                                // Ownership is claimed first so that this instance, as owner,
                                // carries out the destroy of the networked object.
                                netView.ClaimOwnership();
                                netView.Destroy();
                                cleaned++;
                            }
                        }
                    }
                }
                if (cleaned > 0)
                {
                    UnityEngine.Debug.Log($"[ValhallaCore] Ground Janitor: {cleaned} felesleges szemetet takarított el.");
                }
            }
            catch { }
        }

        public static bool IsInsideAdminWard(Vector3 pos)
        {
            // If the field cannot be found or read, no position counts as inside an admin ward.
            if (_allAreasField == null) return false;
            List<PrivateArea> allAreas = _allAreasField.GetValue(null) as List<PrivateArea>;
            if (allAreas == null) return false;

            for (int i = 0; i < allAreas.Count; i++)
            {
                PrivateArea pa = allAreas[i];
                if (pa != null && pa.GetComponent<ZNetView>() != null && pa.GetComponent<ZNetView>().IsValid())
                {
                    if (pa.GetComponent<ZNetView>().GetZDO().GetBool("Valhalla_AdminWard", false))
                    {
                        // This is a 3D distance, so height difference counts towards the radius.
                        if (Vector3.Distance(pa.transform.position, pos) <= pa.m_radius)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public static void HandleUnstuckCommand(Player player)
        {
            if (player == null) return;
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=yellow><b>Beragadás feloldása folyamatban (3 mp)...</b></color>", 0, null, false, true);
            Instance.StartCoroutine(UnstuckCoroutine(player));
        }

        private static IEnumerator UnstuckCoroutine(Player player)
        {
            // The 3-second wait matches the delay announced to the player.
            yield return new WaitForSeconds(3f);
            if (player != null)
            {
                // The player is lifted 2.5 units straight up from the current position, keeping
                // their facing.
                Vector3 safePos = player.transform.position + (Vector3.up * 2.5f);
                player.TeleportTo(safePos, player.transform.rotation, true);
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=green><b>Sikeres feloldás!</b></color>", 0, null, false, true);
            }
        }

        public static bool IsBossName(string name)
        {
            return name == "Eikthyr" || name == "gd_king" || name == "Bonemass" || name == "Dragon" || name == "GoblinKing" || name == "SeekerQueen" || name == "Fader";
        }

        public static int GetPlayersNearbyCount(Vector3 pos, float range)
        {
            return Player.GetPlayersInRangeXZ(pos, range);
        }

        // === 1. ADMIN WARD OVERRIDES ===
        [HarmonyPatch(typeof(Piece), "SetCreator")]
        public static class Patch_Piece_SetCreator
        {
            public static void Postfix(Piece __instance, long creator)
            {
                if (__instance == null) return;
                ZNetView netView = __instance.GetComponent<ZNetView>();
                if (netView == null || !netView.IsValid()) return;

                if (__instance.GetComponent<PrivateArea>() != null)
                {
                    Player me = Player.m_localPlayer;
                    if (me != null && IsAdminPlayer(me))
                    {
                        // The flag lives on the ZDO, so it is kept with the world. It is set only
                        // if the placing local player is an admin at placement time.
                        netView.GetZDO().Set("Valhalla_AdminWard", true);
                        UnityEngine.Debug.Log("[ValhallaCore] Admin Védőkő létrehozva! Sérthetetlen godmode és területvédelem aktiválva.");
                    }
                }
            }
        }

        [HarmonyPatch(typeof(WearNTear), "Damage")]
        public static class Patch_WearNTear_Damage
        {
            public static bool Prefix(WearNTear __instance, HitData hit)
            {
                if (__instance == null || hit == null) return true;

                ZNetView netView = __instance.GetComponent<ZNetView>();
                if (netView != null && netView.IsValid())
                {
                    if (netView.GetZDO().GetBool("Valhalla_AdminWard", false))
                    {
                        // Damage is zeroed and the original method is skipped, so a flagged ward
                        // takes no damage at all.
                        hit.ApplyModifier(0f);
                        hit.m_damage.m_damage = 0f;
                        return false;
                    }
                }

                // Any piece within the radius of an admin ward is protected as well, not only the
                // ward itself.
                if (IsInsideAdminWard(__instance.transform.position))
                {
                    hit.ApplyModifier(0f);
                    hit.m_damage.m_damage = 0f;
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(PrivateArea), "CheckAccess")]
        public static class Patch_PrivateArea_CheckAccess
        {
            public static bool Prefix(PrivateArea __instance, Vector3 point, float radius, bool flash, bool wardCheck, ref bool __result)
            {
                Player me = Player.m_localPlayer;
                if (me != null && IsAdminPlayer(me))
                {
                    // An admin passes the access check for every ward, including wards owned by
                    // others.
                    __result = true;
                    return false;
                }
                return true;
            }
        }

        [HarmonyPatch(typeof(PrivateArea), "Interact")]
        public static class Patch_PrivateArea_Interact
        {
            public static bool Prefix(PrivateArea __instance, Humanoid human, bool hold, bool alt, ref bool __result)
            {
                Player p = human as Player;
                if (p != null && IsAdminPlayer(p))
                {
                    return true;
                }
                return true;
            }
        }

        // === 2. PER-ACCOUNT CHARACTER FOLDERS ===
        [HarmonyPatch(typeof(ZNet), "RPC_PeerInfo")]
        public static class Patch_ZNet_RPC_PeerInfo
        {
            public static bool Prefix(ZNet __instance, ZRpc rpc, ZPackage pkg)
            {
                if (__instance == null || !__instance.IsServer()) return true;
                try
                {
                    ZNetPeer targetPeer = null;
                    var peers = __instance.GetPeers();
                    for (int i = 0; i < peers.Count; i++)
                    {
                        if (peers[i].m_rpc == rpc)
                        {
                            targetPeer = peers[i];
                            break;
                        }
                    }
                    // When the RPC belongs to no known peer, the original handler runs untouched.
                    if (targetPeer == null) return true;

                    string rawSteamId = targetPeer.m_socket.GetHostName();
                    string steamId = rawSteamId.Replace("Steam_", "");

                    // Admins get no per-account character folder.
                    if (IsAdminUser(steamId))
                    {
                        return true;
                    }

                    string accountCharDir = Path.Combine(Utils.GetSaveDataPath(FileHelpers.FileSource.Global), "ValhallaData", "characters", steamId);
                    if (!Directory.Exists(accountCharDir))
                    {
                        Directory.CreateDirectory(accountCharDir);
                    }
                }
                catch { }
                // This always returns true, so peer info handling is never blocked. Failures while
                // creating the folder are swallowed.
                return true;
            }
        }

        // === 3. DETERMINISTIC ADMIN PROTECTION ===
        [HarmonyPatch(typeof(Terminal), "TryRunCommand")]
        public static class Patch_Terminal_TryRunCommand
        {
            public static bool Prefix(Terminal __instance, string text)
            {
                Player me = Player.m_localPlayer;
                string cleanText = text != null ? text.Trim().ToLower() : "";
                // Unstuck is handled before the admin check, so every player can use it, with or
                // without the slash.
                if (cleanText == "/unstuck" || cleanText == "unstuck")
                {
                    HandleUnstuckCommand(me);
                    return false;
                }

                if (me != null && IsAdminPlayer(me))
                {
                    return true;
                }

                // These are prefix matches, so any command starting with these words is blocked
                // for non-admins too, for example "godmode".
                if (cleanText.StartsWith("devcommands") || cleanText.StartsWith("god") || cleanText.StartsWith("fly") || cleanText.StartsWith("ghost") || cleanText.StartsWith("spawn") || cleanText.StartsWith("item") || cleanText.StartsWith("raiseskill") || cleanText.StartsWith("tod") || cleanText.StartsWith("env"))
                {
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, "<color=red><b>Nincs admin jogosultságod ehhez a parancshoz!</b></color>", 0, null, false, true);
                    UnityEngine.Debug.LogWarning("[ValhallaCore Security] Csalási kísérlet blokkolva: " + text);
                    return false;
                }

                return true;
            }
        }

        // === 4. TOMBSTONE LOCKING SYSTEM ===
        [HarmonyPatch(typeof(TombStone), "Interact")]
        public static class Patch_TombStone_Interact
        {
            public static bool Prefix(TombStone __instance, Humanoid character, bool hold, bool alt, ref bool __result)
            {
                if (!TombstoneProtectionEnabled) return true;
                if (__instance == null || character == null) return true;

                Player p = character as Player;
                if (p != null)
                {
                    if (IsAdminPlayer(p)) return true;

                    ZNetView netView = __instance.GetComponent<ZNetView>();
                    if (netView != null && netView.IsValid())
                    {
                        long userId = netView.GetZDO().GetLong("playerID", 0L);
                        long currentUserId = p.GetPlayerID();

                        // A stored id of 0 means no owner is recorded, and then anyone may open
                        // the tombstone.
                        if (userId != 0L && userId != currentUserId)
                        {
                            p.Message(MessageHud.MessageType.Center, "<color=red><b>Ez a sírkő más harcosé! Nem foszthatod ki!</b></color>", 0, null);
                            __result = false;
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        // === 5. AUTO-REPAIR ON WORKBENCH ===
        [HarmonyPatch(typeof(InventoryGui), "Show")]
        public static class Patch_InventoryGui_Show
        {
            public static void Postfix(InventoryGui __instance, Container container)
            {
                if (!AutoRepairEnabled) return;
                if (__instance == null) return;
                
                Player me = Player.m_localPlayer;
                if (me != null && me.GetCurrentCraftingStation() != null)
                {
                    if (__instance.m_repairButton != null && __instance.m_repairButton.interactable)
                    {
                        // The repair button is clicked once each time the inventory opens, and
                        // only while standing at a crafting station.
                        __instance.m_repairButton.onClick.Invoke();
                    }
                }
            }
        }

        // === 6. STACK SIZE & CARRY WEIGHT OVERHAUL ===
        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        public static class Patch_ObjectDB_Awake
        {
            /// <summary>
            /// This remembers which SharedData instances were already scaled, by reference, so a
            /// repeated ObjectDB.Awake does not multiply the same item again.
            /// </summary>
            private static HashSet<ItemDrop.ItemData.SharedData> _scaledItems = new HashSet<ItemDrop.ItemData.SharedData>();

            public static void Postfix(ObjectDB __instance)
            {
                if (__instance == null || __instance.m_items == null) return;
                for (int i = 0; i < __instance.m_items.Count; i++)
                {
                    GameObject objItem = __instance.m_items[i];
                    if (objItem == null) continue;

                    ItemDrop itemDrop = objItem.GetComponent<ItemDrop>();
                    if (itemDrop != null && itemDrop.m_itemData != null && itemDrop.m_itemData.m_shared != null)
                    {
                        ItemDrop.ItemData.SharedData shared = itemDrop.m_itemData.m_shared;
                        // Items with a max stack of 1 are left alone, so tools and gear are not
                        // affected.
                        if (shared.m_maxStackSize > 1 && _scaledItems.Add(shared))
                        {
                            // A stack of 50 becomes 100 at 2x. A weight of 1.0 becomes 0.8 at
                            // 0.8x.
                            shared.m_maxStackSize = Mathf.RoundToInt(shared.m_maxStackSize * StackMultiplier);
                            shared.m_weight = shared.m_weight * WeightMultiplier;
                        }
                    }
                }
            }
        }

        // === 7. SLEEP PERCENTAGE LOGIC ===
        [HarmonyPatch(typeof(EnvMan), "FixedUpdate")]
        public static class Patch_EnvMan_SleepCheck
        {
            public static void Postfix(EnvMan __instance)
            {
                if (ZNet.instance == null || !ZNet.instance.IsServer()) return;
                var peers = ZNet.instance.GetPeers();
                if (peers.Count == 0) return;

                int readyCount = 0;
                int sleepingCount = 0;
                for (int i = 0; i < peers.Count; i++)
                {
                    ZNetPeer peer = peers[i];
                    if (peer.IsReady())
                    {
                        readyCount++;
                        ZDO characterZdo = ZDOMan.instance.GetZDO(peer.m_characterID);
                        if (characterZdo != null && characterZdo.GetBool("inBed", false))
                        {
                            sleepingCount++;
                        }
                    }
                }

                // With 4 ready peers and 2 in bed, 2/4 = 0.5 meets the 0.5 requirement and the
                // night is skipped. Peers that are not ready count towards neither side.
                if (readyCount > 0 && ((float)sleepingCount / readyCount) >= SleepPercentageRequired)
                {
                    __instance.SkipToMorning();
                }
            }
        }

        // === 8. WORLD RAID ENGINE ===
        [HarmonyPatch(typeof(Character), "Awake")]
        public static class Patch_Character_Awake
        {
            public static void Postfix(Character __instance)
            {
                if (__instance == null || __instance is Player) return;
                if (ZNet.instance == null || !ZNet.instance.IsServer()) return;

                // Unity appends "(Clone)" to instantiated objects. It is removed so the prefab
                // name can be compared.
                string cleanName = __instance.gameObject.name.Replace("(Clone)", "").Trim();
                if (IsBossName(cleanName))
                {
                    ZNetView netView = __instance.GetComponent<ZNetView>();
                    // The flag on the ZDO stops the boss from being scaled again when it is
                    // reloaded.
                    if (netView == null || !netView.IsValid() || netView.GetZDO().GetBool("Valhalla_RaidScaled", false)) return;
                    float baseHP = __instance.GetMaxHealth();
                    int playersNearby = GetPlayersNearbyCount(__instance.transform.position, 100f);

                    // With nobody in range, the count is treated as one, so the multiplier never
                    // drops below 1.
                    if (playersNearby < 1) playersNearby = 1;
                    // Each extra player within 100 units on XZ adds 50%. With 4 players the
                    // multiplier is 1 + 3 × 0.5 = 2.5, so 2000 HP becomes 5000.
                    float multiplier = 1f + ((playersNearby - 1) * 0.5f);
                    float finalHP = baseHP * multiplier;

                    __instance.SetMaxHealth(finalHP);
                    __instance.SetHealth(finalHP);
                    netView.GetZDO().Set("Valhalla_RaidScaled", true);

                    UnityEngine.Debug.Log($"[ValhallaCore Raid] Boss {cleanName} életereje beállítva: {finalHP} HP ({playersNearby} harcos, {multiplier}x szorzó).");
                }
            }
        }

        // === 9. MINIMAP RAID COUNTDOWN UI ===
        [HarmonyPatch(typeof(Minimap), "Update")]
        public static class Patch_Minimap_Update
        {
            private static GameObject _countdownTextObj;
            private static Text _countdownText;

            public static void Postfix(Minimap __instance)
            {
                if (__instance == null || __instance.m_largeRoot == null) return;

                if (__instance.m_largeRoot.activeInHierarchy && (IsRaidCountdown || IsRaidActive))
                {
                    // The label is created once and parented to the large map, so it is shown and
                    // hidden together with it.
                    if (_countdownTextObj == null)
                    {
                        _countdownTextObj = new GameObject("Valhalla_RaidCountdown");
                        _countdownTextObj.transform.SetParent(__instance.m_largeRoot.transform, false);

                        RectTransform rect = _countdownTextObj.AddComponent<RectTransform>();
                        // These anchor the label to the bottom-right corner, 30 units left and 40
                        // units up from it.
                        rect.anchorMin = new Vector2(1f, 0f);
                        rect.anchorMax = new Vector2(1f, 0f);
                        rect.pivot = new Vector2(1f, 0f);
                        rect.anchoredPosition = new Vector2(-30f, 40f);
                        rect.sizeDelta = new Vector2(380f, 65f);

                        _countdownText = _countdownTextObj.AddComponent<Text>();
                        _countdownText.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                        _countdownText.fontSize = 15;
                        _countdownText.alignment = TextAnchor.LowerRight;
                        _countdownText.color = new Color(0.98f, 0.75f, 0.14f);
                    }
                    else if (!_countdownTextObj.activeSelf)
                    {
                        _countdownTextObj.SetActive(true);
                    }

                    if (IsRaidCountdown)
                    {
                        // RaidTargetTime is measured against Time.time and clamped at zero. For
                        // example, 125 seconds left shows as 02:05.
                        float remaining = Mathf.Max(0f, RaidTargetTime - Time.time);
                        int mins = (int)(remaining / 60f);
                        int secs = (int)(remaining % 60f);
                        _countdownText.text = string.Format("⚔️ VILÁG BOSS OSTROM KEZDETÉIG: {0:D2}:{1:D2}\n📍 Helyszín: {2} ({3})", mins, secs, RaidLocationBiome, RaidBossName);
                    }
                    else if (IsRaidActive)
                    {
                        _countdownText.text = string.Format("⚔️ A BOSS MEGJELENT! AZ OSTROM FOLYAMATBAN!\n📍 Helyszín: {0} ({1})", RaidLocationBiome, RaidBossName);
                    }
                }
                else if (_countdownTextObj != null && _countdownTextObj.activeSelf)
                {
                    _countdownTextObj.SetActive(false);
                }
            }
        }

        // === 10. TRANSLATION FILE SCAN ===
        [HarmonyPatch(typeof(Localization), "SetupLanguage")]
        public static class Patch_Localization_SetupLanguage
        {
            public static void Postfix(Localization __instance, string language)
            {
                if (__instance == null) return;
                try
                {
                    // The scan covers the BepInEx config folder's ValhallaTranslations directory,
                    // including subfolders.
                    string transDir = Path.Combine(Paths.ConfigPath, "ValhallaTranslations");
                    if (Directory.Exists(transDir))
                    {
                        string[] files = Directory.GetFiles(transDir, "*.json", SearchOption.AllDirectories);
                        for (int i = 0; i < files.Length; i++)
                        {
                            // The try encloses the whole loop, so an error in one file stops the
                            // files after it from being read.
                            string content = File.ReadAllText(files[i], System.Text.Encoding.UTF8);
                            // This picks up every "key": "value" string pair anywhere in the file,
                            // at any nesting depth. Escaped quotes inside strings are allowed, and
                            // Regex.Unescape then resolves the escapes.
                            MatchCollection pairs = Regex.Matches(content, @"""((?:[^""\\]|\\.)*)""\s*:\s*""((?:[^""\\]|\\.)*)""");
                            for (int j = 0; j < pairs.Count; j++)
                            {
                                __instance.AddWord(Regex.Unescape(pairs[j].Groups[1].Value), Regex.Unescape(pairs[j].Groups[2].Value));
                            }
                        }
                    }
                }
                catch { }
            }
        }
    }
}
