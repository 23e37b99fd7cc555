/*
 * Defines the chat command table and sends typed slash commands to their handlers. Two arrays,
 * Game (the game's own command names) and Mod, are merged into ByName, where a Mod entry replaces
 * a Game entry of the same name. A Harmony prefix on DazedCommands.IsServerCommand passes every
 * "/" line to TryHandle, which checks host rights, the achievements setting and the "confirm" word
 * before it calls the handler. Lines that TryHandle declines go on to the game's method with
 * cheats switched on for that one call, and a finalizer switches them off again and reports any
 * exception. Replies go to the asking remote player, to the chat or to the dev panel log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FishNet.Object;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DevToolsUnlocked
{
    /// <summary>
    /// One chat command: its name without the slash, an argument hint, help text, access and
    /// confirm rules, and a handler called with the arguments that follow the name.
    /// </summary>
    public sealed class CommandInfo
    {
        public string Name;
        public string Args;
        public string Help;
        /// <summary>
        /// When this is true and the player is not the server host, TryHandle forwards the line
        /// instead of running it.
        /// </summary>
        public bool HostOnly;
        public bool Destructive;      // needs "confirm" after the name
        /// <summary>
        /// When this is null, TryHandle returns false, so the game's own code handles the line.
        /// </summary>
        public Action<string[]> Run;

        /// <summary>
        /// For example, Name "spawn" with Args "&lt;item&gt;" gives "/spawn &lt;item&gt;"; an empty
        /// Args gives just "/help".
        /// </summary>
        public string Usage { get { return "/" + Name + (string.IsNullOrEmpty(Args) ? "" : " " + Args); } }
    }

    public static class Commands
    {
        /// <summary>
        /// Can appear anywhere among the arguments and is matched without regard to case; it is
        /// removed before the handler runs.
        /// </summary>
        public const string ConfirmWord = "confirm";

        /// <summary>
        /// The game's private dictionary from typed spawn name to prefab, read through reflection.
        /// </summary>
        static readonly FieldInfo NameToSpawnableField = AccessTools.Field(typeof(GameInfo), "_nameToSpawnable");
        static readonly FieldInfo SlotMachineInstanceField = AccessTools.Field(typeof(SlotMachine), "_instance");

        // The game's own commands.
        public static readonly CommandInfo[] Game = new[]
        {
            G("spawn", "<item>", "Spawns an item or creature in front of you", false, a => Spawn(a, false, false)),
            G("spawndead", "<creature>", "Spawns a dead creature", false, a => Spawn(a, true, false)),
            G("spawndrip", "<creature>", "Spawns a drip creature", false, a => Spawn(a, false, true)),
            G("spawndripdead", "<creature>", "Spawns a dead drip creature (feeds the slot machine)", false, a => Spawn(a, true, true)),
            G("godmode", "", "Toggles god mode for everyone (the game's own)"),
            G("oneshot", "", "Toggles one-shot kills"),
            G("killboss", "", "Kills the current boss"),
            G("addmoney", "", "Adds 9999 money"),
            G("removemoney", "", "Removes 9999 money"),
            G("grill", "", "Unlocks the grill", true),
            G("boat", "", "Unlocks the boat", true),
            G("nextisland", "", "Teleports everyone to the next island"),
            G("previsland", "", "Teleports everyone to the previous island"),
            G("island", "<scene>|mini", "Teleports everyone to an island (see /islands); \"mini\" picks a random mini island", false, WorldTools.Island),
            M("showkillscores", "", "Shows every kill score bonus (on your screen)", false,
              _ => ShowKillScores()),
            G("allskins", "", "Unlocks every skin (replaces your skin save)", true),
            G("noskins", "", "Locks every skin (wipes your skin save)", true),
            G("killallcreatures", "", "Marks every creature as caught in the journal", true),
            G("killalldripcreatures", "", "Marks every drip creature as caught", true),
            G("resetallcreatures", "", "Clears every creature from the journal", true),
            G("resetalldripcreatures", "", "Clears every drip creature from the journal", true),
            G("finishgame", "", "Plays the ending", true),
            G("unlockachievements", "", "Unlocks your real Steam achievements", true),
            G("lockachievements", "", "Locks your real Steam achievements", true),
        };

        /// <summary>
        /// Commands this mod adds; a name that also appears in Game replaces the game's entry in
        /// ByName.
        /// </summary>
        public static readonly CommandInfo[] Mod = new[]
        {
            M("help", "", "Lists every command", false, _ => Help()),
            M("items", "[filter]", "Lists spawnable names (full list saved to a file)", false, Items),
            M("islands", "", "Lists island scene names for /island", false, _ => Islands()),
            M("god", "[player|all]", "Toggles god mode for you, a player or everyone", true, WorldTools.God),
            M("heal", "[player|all]", "Fills health and hunger", true, WorldTools.Heal),
            M("hurt", "[amount] [player|all]", "Damages (25 by default); players in god mode are spared", true, WorldTools.Hurt),
            M("kill", "[player|all]", "Kills; players in god mode are spared", true, WorldTools.Kill),
            M("bring", "<player|all>", "Teleports players in front of you", true, WorldTools.Bring),
            M("goto", "<player>", "Teleports you next to a player", true, WorldTools.GoTo),
            M("money", "<amount> [euro]", "Adds money (negative removes it), dollars or euro", true, WorldTools.Money),
            M("skins", "<item|boat>", "Lists an item's skins with index, rarity and owned state", false, Skins),
            M("unlockskin", "<item|boat> <index|all>", "Unlocks skins in your save", false, a => SkinTools.SetSkins(a, true)),
            M("lockskin", "<item|boat> <index|all>", "Locks skins in your save (backs up first)", false, a => SkinTools.SetSkins(a, false)),
            M("backupskins", "", "Saves a copy of your unlocked skins", false, _ => SkinTools.Backup("manual", true)),
            M("restoreskins", "[number]", "Lists skin backups, or restores one", false, SkinTools.Restore),
            M("slots", "<item|boat> <index> | off", "The next slot machine rolls win this skin, until /slots off", true, Slots),
            M("roll", "", "Rolls the slot machine on this island without feeding it", true, _ => Roll()),
            M("slotpool", "", "Shows the slot machine's prize pool and odds", false, _ => SlotPool()),
        };

        /// <summary>
        /// GroupBy keeps source order, Game before Mod, so Last picks the Mod entry when a name
        /// appears in both arrays.
        /// </summary>
        internal static readonly Dictionary<string, CommandInfo> ByName = Game.Concat(Mod).GroupBy(c => c.Name).ToDictionary(g => g.Key, g => g.Last());

        /// <summary>
        /// Commands built here always need the host, and their handler defaults to null so the
        /// game's own code runs them.
        /// </summary>
        static CommandInfo G(string name, string args, string help, bool destructive = false, Action<string[]> run = null)
        {
            return new CommandInfo { Name = name, Args = args, Help = help, HostOnly = true, Destructive = destructive, Run = run };
        }

        /// <summary>
        /// Commands with hostOnly false run on any client, for example listings or edits to the
        /// local skin save.
        /// </summary>
        static CommandInfo M(string name, string args, string help, bool hostOnly, Action<string[]> run)
        {
            return new CommandInfo { Name = name, Args = args, Help = help, HostOnly = hostOnly, Run = run };
        }

        /// <summary>
        /// True only when this instance runs an initialized server; clients and sessions with no
        /// server give false.
        /// </summary>
        public static bool IsHost { get { return Server.Instance != null && Server.Instance.IsServerInitialized; } }

        public static string DataFolder
        {
            get
            {
                // The folder is created on every read so callers can write into it at once;
                // CreateDirectory does nothing when it already exists.
                string folder = Path.Combine(BepInEx.Paths.ConfigPath, "DevToolsUnlocked");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static void Execute(string line)
        {
            if (string.IsNullOrWhiteSpace(line)) return;
            // Goes through the game's command entry so the Harmony prefix below routes the line
            // like a typed one; the return value is ignored.
            DazedCommands.IsServerCommand(line.Trim());
        }

        /// <summary>
        /// Every reply is logged. While a remote request runs, it is announced back to that player
        /// instead; otherwise it goes to chat if the chat manager exists, else to the panel log.
        /// </summary>
        public static void Reply(string message)
        {
            Plugin.Log.LogInfo(message);
            if (Remote.Requester != null)
            {
                Remote.Announce(message);
                return;
            }
            if (ChatManagerReady()) ChatManager.ChatMessage(message);
            else DevPanel.AddLog(message);
        }

        static bool ChatManagerReady()
        {
            var instance = AccessTools.Field(typeof(ChatManager), "_instance")?.GetValue(null);
            // The cast to UnityEngine.Object uses Unity's null check, which also reports a
            // destroyed manager as missing.
            return instance as UnityEngine.Object != null;
        }

        /// <summary>
        /// Returns true when the line was dealt with here (run, refused, forwarded or held for
        /// confirm) and false to let the game's own command run. It expects a line that starts with
        /// "/", which the prefix checks. For example, "/Spawn  Fish confirm" gives the name "spawn"
        /// and the args ["Fish", "confirm"].
        /// </summary>
        public static bool TryHandle(string line)
        {
            // RemoveEmptyEntries makes repeated spaces harmless; a lone "/" yields no parts.
            string[] parts = line.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return false;
            string name = parts[0].ToLowerInvariant();
            string[] args = parts.Skip(1).ToArray();

            // Names that are not in the table go on to the game.
            if (!ByName.TryGetValue(name, out CommandInfo command)) return false;

            if (command.HostOnly && !IsHost)
            {
                // A friend asked: the host is the one with the save.
                if (!Remote.TrySend(name, "/" + string.Join(" ", parts))) Reply("Only the host can use /" + name + ".");
                // Counted as handled whether or not forwarding worked, so the game does not also
                // run it on this client.
                return true;
            }

            // The confirm word is found before any check so it can be dropped from the arguments
            // later.
            bool confirmed = args.Any(a => a.Equals(ConfirmWord, StringComparison.OrdinalIgnoreCase));
            // Applies to both achievement commands, whatever the confirm setting.
            if (command.Name.EndsWith("achievements") && !Plugin.AllowAchievements.Value)
            {
                Reply("/" + name + " changes your real Steam achievements and is off. Turn on AllowAchievementCommands in the config to use it.");
                return true;
            }
            // Destructive commands need "confirm" only when the config asks for it; otherwise they
            // run straight away.
            if (command.Destructive && Plugin.RequireConfirm.Value && !confirmed)
            {
                Reply("/" + name + ": " + command.Help + ". Type <b>/" + name + " confirm</b> to run it.");
                return true;
            }

            // The backup comes before the Run check, so it is made even though these game commands
            // have no handler and are passed on to the game.
            if (name == "allskins" || name == "noskins")
            {
                // Keep a copy: these replace the whole skin save.
                SkinTools.Backup("before-" + name, false);
            }

            // Game commands without a handler reach this point; returning false sends them on to
            // the game with cheats on.
            if (command.Run == null) return false;
            // "confirm" is removed so handlers see only their own arguments.
            command.Run(args.Where(a => !a.Equals(ConfirmWord, StringComparison.OrdinalIgnoreCase)).ToArray());
            return true;
        }

        static void Help()
        {
            Reply("<b>Game:</b> " + string.Join(", ", Game.Select(c => c.Usage)));
            Reply("<b>DevToolsUnlocked:</b> " + string.Join(", ", Mod.Select(c => c.Usage)));
            Reply("Commands that change the save need \"confirm\". The panel (" + Plugin.PanelKeyName() + ") lists them all.");
        }

        /// <summary>
        /// Arguments are joined without spaces, so "/spawn big fish" looks up "bigfish".
        /// </summary>
        static void Spawn(string[] args, bool dead, bool drip)
        {
            string wanted = string.Join("", args).ToLowerInvariant();
            Item prefab = wanted.Length > 0 ? GameInfo.GetSpawnable(wanted) : null;
            if (prefab == null)
            {
                Reply("No item called \"" + wanted + "\". /items lists the names.");
                return;
            }
            // The dead and drip variants need a Creature component on the prefab.
            if ((dead || drip) && prefab.GetComponent<Creature>() == null)
            {
                Reply(wanted + " isn't a creature: only /spawn works for it.");
                return;
            }

            Transform cam = AskerCamera();
            // Nothing spawns when neither a requester camera nor a local camera is found.
            if (cam == null) return;

            // The item is placed two units along the camera's forward direction.
            Item spawned = UnityEngine.Object.Instantiate(prefab, cam.position + cam.forward * 2f, Quaternion.identity);
            // Drip and dead state are applied to the instance before it is passed to
            // Server.Instance.Spawn.
            if (drip) spawned.GetComponent<Creature>().SetDrip();
            if (dead) spawned.GetComponent<Creature>().ServerKillOnSpawn();
            Server.Instance.Spawn(spawned.gameObject);
        }

        /// <summary>The camera of the friend whose request is running, else the local one.</summary>
        internal static Transform AskerCamera() => Remote.Requester != null ? Remote.Requester.CamObject
            : GameInfo.CurCamera != null ? GameInfo.CurCamera.transform : null;

        /// <summary>
        /// Adds three kill score entries worth 100 each, one for each index 0 to 2 passed to
        /// GetAllBonuses, to the local player.
        /// </summary>
        static void ShowKillScores()
        {
            if (Player.LocalPlayer == null) return;
            for (int i = 0; i < 3; i++)
            {
                Player.LocalPlayer.KillScore.AddKillScore("All killscores " + i, 100, KillScoreCalculator.GetAllBonuses(i));
            }
        }

        /// <summary>The names /spawn, /slots and /skins are typed in, straight from the game.</summary>
        public static List<string> SpawnableNames()
        {
            // Returns an empty list when the field is missing or not yet filled, which Items
            // reports as not loaded.
            var names = NameToSpawnableField?.GetValue(null) as Dictionary<string, Item>;
            return names != null ? names.Keys.OrderBy(k => k).ToList() : new List<string>();
        }

        static void Items(string[] args)
        {
            List<string> all = SpawnableNames();
            if (all.Count == 0)
            {
                Reply("The item list isn't loaded yet.");
                return;
            }
            string filter = string.Join("", args).ToLowerInvariant();
            // An empty filter matches every name, because Contains("") is true.
            var shown = all.Where(n => n.Contains(filter)).ToList();
            // Chat shows at most 40 names; for example, 55 matches give 40 names followed by ",
            // ...".
            Reply(shown.Count + " of " + all.Count + " items: " + string.Join(", ", shown.Take(40)) + (shown.Count > 40 ? ", ..." : ""));

            // The file is rewritten on every /items call and lists every spawnable, whatever the
            // filter.
            string file = WriteItemList();
            if (file != null) Reply("Full list: " + file);
        }

        /// <summary>Every spawnable with its ID, written to a file; returns its path.</summary>
        public static string WriteItemList()
        {
            // Returns null when the dictionary is missing or empty, so callers skip the path
            // reply.
            var names = NameToSpawnableField?.GetValue(null) as Dictionary<string, Item>;
            if (names == null || names.Count == 0) return null;
            try
            {
                var lines = new List<string>
                {
                    "# name (for /spawn, /slots ...) | ID | display name | kind | skins | class | components | cost | worth",
                };
                foreach (var entry in names.OrderBy(p => p.Key))
                {
                    Item item = entry.Value;
                    string display;
                    // If the display name lookup fails, that column is left empty and the row is
                    // still written.
                    try { display = item.GetName(); } catch (Exception) { display = ""; }

                    bool creature = item.GetComponent<Creature>() != null;
                    string kind = creature ? "creature" : item.IsQuestItem ? "quest item" : "item";
                    int skins = item.SkinPreset != null ? item.SkinPreset.Skins.Count : 0;
                    // Only behaviours from the assembly that defines Item are listed, each type
                    // once.
                    string components = string.Join(",", item.GetComponents<MonoBehaviour>()
                        .Where(m => m != null && m.GetType().Assembly == typeof(Item).Assembly)
                        .Select(m => m.GetType().Name)
                        .Distinct());

                    // These values are read by name through reflection; Field gives "" when the
                    // item's type has no such field.
                    string cost = Field(item, "_cost");
                    string worth = Field(item, "_worth");
                    string currency = Field(item, "_currency");

                    // Cost and currency share the eighth column, separated by a space.
                    lines.Add(string.Format("{0} | {1} | {2} | {3} | {4} | {5} | {6} | {7} {8} | {9}",
                        entry.Key, item.ID, display, kind, skins, item.GetType().Name, components, cost, currency, worth));
                }
                string path = Path.Combine(DataFolder, "spawnables.txt");
                File.WriteAllLines(path, lines);
                return path;
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Could not write the item list: " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the named instance field's value as text, or "" when the field is absent, null
        /// or throws on reading.
        /// </summary>
        static string Field(object o, string name)
        {
            try
            {
                return AccessTools.Field(o.GetType(), name)?.GetValue(o)?.ToString() ?? "";
            }
            catch (Exception) { return ""; }
        }

        /// <summary>The levels named in Build Settings.</summary>
        public static List<string> IslandNames()
        {
            var names = new List<string>();
            // Starts at build index 1, so the scene at index 0 is not listed.
            for (int i = 1; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                // Keeps the file name without folder or extension and removes spaces; for example,
                // "Assets/Scenes/Big Island.unity" gives "BigIsland".
                names.Add(Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)).Replace(" ", ""));
            }
            return names;
        }

        static void Islands()
        {
            Reply("Islands: " + string.Join(", ", IslandNames()) + ". Use /island <name>.");
        }

        static void Skins(string[] args)
        {
            // Resolve reports its own errors, so a false result simply returns.
            if (!SkinTools.Resolve(string.Join("", args), out SkinTools.Target target)) return;
            HashSet<byte> owned = SkinTools.Owned(target.ID);
            var lines = new List<string>();
            for (int i = 0; i < target.Preset.Skins.Count; i++)
            {
                ItemSkin skin = target.Preset.Skins[i];
                // Index 0 always shows as the default. Other skins with rarity NONE show as
                // unobtainable, and the rest are owned when their byte index is in the saved set.
                string state = i == 0 ? "default" : skin.Rarity == Rarity.NONE ? "unobtainable" : owned.Contains((byte)i) ? "owned" : "locked";
                lines.Add(i + " " + skin.Name + " <color=#" + RarityColor(skin.Rarity) + ">" + skin.Rarity + "</color> (" + state + ")");
            }
            Reply("<b>" + target.Label + "</b> skins: " + string.Join(", ", lines));
        }

        /// <summary>
        /// Returns a hex colour without "#" for a rich-text tag; rarities without a case here, or a
        /// lookup that throws, give grey "AAAAAA".
        /// </summary>
        public static string RarityColor(Rarity rarity)
        {
            try
            {
                switch (rarity)
                {
                    case Rarity.COMMON: return ColorUtility.ToHtmlStringRGB(GameInfo.CommonColor);
                    case Rarity.RARE: return ColorUtility.ToHtmlStringRGB(GameInfo.RareColor);
                    case Rarity.LEGENDARY: return ColorUtility.ToHtmlStringRGB(GameInfo.LegendaryColor);
                }
            }
            catch (Exception)
            {
            }
            return "AAAAAA";
        }

        /// <summary>
        /// Static fields of SlotMachineManager that hold the forced prize; ForcedPrize treats an
        /// index of 255 as no prize.
        /// </summary>
        static readonly FieldInfo CheatItemField = AccessTools.Field(typeof(SlotMachineManager), "_cheatItem");
        static readonly FieldInfo CheatIndexField = AccessTools.Field(typeof(SlotMachineManager), "_cheatSkinIndex");

        static void Slots(string[] args)
        {
            // "off" passes 255 as the index, the value ForcedPrize reads as no forced prize.
            if (args.Length == 1 && args[0].Equals("off", StringComparison.OrdinalIgnoreCase))
            {
                SlotMachineManager.SetCheatSkin(null, 255);
                Reply("Slot machine rolls are random again.");
                return;
            }
            // The last argument is the index and everything before it is the item name, so "/slots
            // big fish 3" gives "bigfish" and 3. byte.TryParse also rejects negative values and
            // values above 255.
            if (args.Length < 2 || !byte.TryParse(args[args.Length - 1], out byte index))
            {
                Reply("Usage: /slots <item|boat> <index>, or /slots off. /skins <item> shows the indexes.");
                return;
            }
            SetSlotsSkin(string.Join("", args.Take(args.Length - 1)), index);
        }

        /// <summary>Makes every slot machine roll win this skin of an item or the boat.</summary>
        public static void SetSlotsSkin(string itemName, byte index)
        {
            if (!SkinTools.Resolve(itemName, out SkinTools.Target target)) return;
            // For example, a preset with 4 skins accepts indexes 0 to 3.
            if (index >= target.Preset.Skins.Count)
            {
                Reply(target.Label + " has skins 0 to " + (target.Preset.Skins.Count - 1) + ".");
                return;
            }
            ItemSkin skin = target.Preset.Skins[index];
            if (skin.Rarity == Rarity.NONE)
            {
                Reply(skin.Name + " is a default/unobtainable skin: the slot machine can't roll it.");
                return;
            }
            // The boat is passed as a null item, the same case that ForcedPrize reads back as the
            // boat.
            SlotMachineManager.SetCheatSkin(target.IsBoat ? null : target.Item, index);
            Reply("Every slot machine roll now wins <b>" + target.Label + " " + skin.Name + "</b> (" + skin.Rarity + ") until /slots off.");
        }

        static void Roll()
        {
            // The Unity null check on the static instance, together with the prize list, tells
            // whether this island has a machine.
            if (SlotMachineInstanceField?.GetValue(null) as UnityEngine.Object == null || SlotMachine.AvailableItems == null)
            {
                Reply("There's no slot machine on this island.");
                return;
            }
            if (SlotMachine.IsRolling)
            {
                Reply("The slot machine is already rolling.");
                return;
            }
            // A remote request rolls for the player who asked; otherwise the roll is for the local
            // player.
            Player requester = Remote.Requester != null ? Remote.Requester : Player.LocalPlayer;
            if (requester == null) return;
            SlotMachineManager.RollRandom(requester);
        }

        static void SlotPool()
        {
            // SlotPoolText joins its parts with "\n", and each part is sent as a separate reply.
            foreach (string line in SlotPoolText().Split('\n')) Reply(line);
        }

        /// <summary>The machine's prize pool: how many collections it draws from
        /// and how many skins of the three rarities each has.</summary>
        public static string SlotPoolText()
        {
            Item[] pool = SlotMachine.AvailableItems;
            // With no pool, a message is returned instead of a summary.
            if (pool == null) return "No slot machine has been loaded yet: visit an island with one.";

            var collections = new List<string>();
            foreach (Item item in pool)
            {
                // Items without a skin preset have nothing to win and are left out.
                if (item == null || item.SkinPreset == null) continue;
                collections.Add(PoolEntry(SafeName(item), item.SkinPreset));
            }
            // The boat counts as a collection of its own unless the machine excludes it.
            if (!SlotMachine.ExcludeBoat && BoatManager.Boat != null)
                collections.Add(PoolEntry("Boat", BoatManager.Boat.SkinPreset));

            // The odds in this text are fixed wording, not computed from the pool.
            string text = "Slot pool (" + collections.Count + " collections, common/rare/legendary skins): " +
                string.Join(", ", collections) + "\n" +
                "Each roll: 7 common, 2 rare and 1 legendary slot, one wins at random (70/20/10%), then an even pick of collection and skin.";
            string forced = ForcedPrize();
            if (forced != null) text += "\nForced prize (/slots): " + forced;
            return text;
        }

        /// <summary>
        /// Describes the skin set by /slots, or returns null when none is forced or the index no
        /// longer matches a skin. A null item with a valid index refers to the boat's preset.
        /// </summary>
        public static string ForcedPrize()
        {
            // The pattern also gives null when the field is missing or does not hold a byte.
            if (!(CheatIndexField?.GetValue(null) is byte index) || index == 255) return null;
            Item item = CheatItemField?.GetValue(null) as Item;
            SkinPreset preset = item != null ? item.SkinPreset : BoatManager.Boat != null ? BoatManager.Boat.SkinPreset : null;
            if (preset == null || index >= preset.Skins.Count) return null;
            return (item != null ? SafeName(item) : "Boat") + " " + preset.Skins[index].Name + " (" + preset.Skins[index].Rarity + ")";
        }

        static string PoolEntry(string name, SkinPreset preset)
        {
            // Counts the skins of one rarity; for example, a preset with 5 common, 2 rare and 1
            // legendary skins gives "Name 5/2/1". Skins with rarity NONE are not counted.
            int Count(Rarity r) { return preset.Skins.Count(s => s.Rarity == r); }
            return name + " " + Count(Rarity.COMMON) + "/" + Count(Rarity.RARE) + "/" + Count(Rarity.LEGENDARY);
        }

        /// <summary>
        /// Falls back to the Unity object name when GetName throws or returns an empty string.
        /// </summary>
        public static string SafeName(Item item)
        {
            try
            {
                string name = item.GetName();
                if (!string.IsNullOrEmpty(name)) return name;
            }
            catch (Exception)
            {
            }
            return item.name;
        }
    }

    /// <summary>Runs our commands before the game's own.</summary>
    [HarmonyPatch(typeof(DazedCommands), "IsServerCommand")]
    static class IsServerCommandPatch
    {
        /// <summary>
        /// Returning false skips the game's method and leaves __result true; returning true lets
        /// the game's method run. __state records whether this prefix switched cheats on.
        /// </summary>
        static bool Prefix(string fullCommand, ref bool __result, out bool __state)
        {
            __state = false;
            // Lines without a leading slash are left entirely to the game.
            if (string.IsNullOrEmpty(fullCommand) || !fullCommand.StartsWith("/")) return true;

            // Set before TryHandle so that a skipped original still reports the line as a command.
            __result = true;
            if (Commands.TryHandle(fullCommand))
            {
                return false;
            }

            // The game's own command: it only runs with cheats on, so turn them
            // on for this one and off again afterwards.
            if (!ClientSettings.CheatsEnabled)
            {
                ClientSettings.ToggleCheats(true);
                // Only cheats that this prefix switched on are switched off again, so a player who
                // already had them on keeps them.
                __state = true;
            }
            return true;
        }

        /// <summary>
        /// Harmony runs the finalizer after the prefix and the original even when one of them
        /// throws; returning null swallows the exception.
        /// </summary>
        static Exception Finalizer(Exception __exception, string fullCommand, ref bool __result, bool __state)
        {
            if (__state)
            {
                ClientSettings.ToggleCheats(false);
            }
            if (__exception == null) return null;

            // A failing command would break the chat send: say what happened instead.
            __result = true;
            Plugin.Log.LogError(fullCommand + " failed: " + __exception);
            // Only the exception's type name goes to chat; the full exception is written to the
            // log.
            Commands.Reply(fullCommand + " failed: " + __exception.GetType().Name + ". Check the name with /items or /skins.");
            return null;
        }
    }
}
