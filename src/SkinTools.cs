/*
 * Reads and edits the unlocked skin lists of the game's local save, reached through the private
 * static SaveManager field _curLocalSave by reflection. A target is either an item with a skin
 * preset or the boat, which uses ID 255. Unlocking goes through SaveManager.UnlockSkin while
 * locking removes entries from the save lists directly, and both end with SaveLocal. Backups are
 * JSON copies in a folder under Commands.DataFolder, listed newest first by file name and pruned
 * to 30; locking several skins and restoring each write one first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DevToolsUnlocked
{
    public static class SkinTools
    {
        /// <summary>
        /// One skinnable thing; for the boat, ID is 255 and Item stays null.
        /// </summary>
        public sealed class Target
        {
            public byte ID;
            public Item Item;
            public SkinPreset Preset;
            public string Label;
            public bool IsBoat { get { return ID == 255; } }
        }

        private static SaveManager.LocalSaveObject LocalSave
        {
            // Null when the field wasn't found or no save is loaded, and every caller checks for
            // that before touching the lists.
            get { return LocalSaveField?.GetValue(null) as SaveManager.LocalSaveObject; }
        }

        private static readonly FieldInfo LocalSaveField = AccessTools.Field(typeof(SaveManager), "_curLocalSave");

        /// <summary>Every skinnable spawnable, plus the boat.</summary>
        public static List<Target> AllTargets()
        {
            List<Target> targets = new List<Target>();
            try
            {
                // A null collection counts as empty; an exception ends the loop but keeps the
                // items collected so far, and the boat is still added.
                foreach (Item item in GameInfo.ItemWithSkinsforCommands ?? new Item[0])
                {
                    if (item == null || item.SkinPreset == null) continue;
                    targets.Add(new Target { ID = item.ID, Item = item, Preset = item.SkinPreset, Label = Commands.SafeName(item) });
                }
            }
            catch (Exception) { }

            if (BoatManager.Boat != null && BoatManager.Boat.SkinPreset != null)
                targets.Add(new Target { ID = 255, Preset = BoatManager.Boat.SkinPreset, Label = "Boat" });
            return targets;
        }

        /// <summary>Finds an item by name or ID, or the boat ("boat" or 255). Spaces don't matter.</summary>
        public static bool Resolve(string name, out Target target)
        {
            target = null;
            // "Blue Shark" becomes "blueshark", so both the ID parse and the name lookup see
            // lowercase text without spaces.
            name = (name ?? "").Replace(" ", "").ToLowerInvariant();
            if (name.Length == 0) { Commands.Reply("Name an item (/items lists them) or \"boat\"."); return false; }

            // Checked before the byte parse below, which would otherwise treat "255" as an item
            // ID.
            if (name == "boat" || name == "255")
            {
                if (BoatManager.Boat == null) { Commands.Reply("The boat isn't loaded: join a world first."); return false; }
                target = new Target { ID = 255, Preset = BoatManager.Boat.SkinPreset, Label = "Boat" };
                return true;
            }

            // Text that parses as a byte (0 to 255) is an ID; anything else, such as "300", goes
            // to the spawnable name lookup.
            Item item = byte.TryParse(name, out byte id) ? GameInfo.IDToItem(id) : GameInfo.GetSpawnable(name);
            if (item == null) { Commands.Reply("No item called \"" + name + "\". /items lists the names."); return false; }
            if (item.SkinPreset == null) { Commands.Reply(Commands.SafeName(item) + " has no skins."); return false; }

            target = new Target { ID = item.ID, Item = item, Preset = item.SkinPreset, Label = Commands.SafeName(item) };
            return true;
        }

        public static HashSet<byte> Owned(byte id)
        {
            SaveManager.LocalSaveObject save = LocalSave;
            if (save == null) return new HashSet<byte>();
            // Each result is a new set, so changes to it don't reach the save; no save or no entry
            // for the item gives an empty set.
            if (id == 255) return new HashSet<byte>(save.UnlockedBoatSkins);
            SavedItemSkin entry = save.UnlockedItemSkins.FirstOrDefault(s => s.ID == id);
            return entry != null ? new HashSet<byte>(entry.SkinsUnlocked) : new HashSet<byte>();
        }

        // ------------------------------------------------------------------ unlock / lock

        public static void SetSkins(string[] args, bool unlock)
        {
            string command = unlock ? "unlockskin" : "lockskin";
            if (args.Length < 2) { Commands.Reply("Usage: /" + command + " <item|boat> <index|all>"); return; }

            // All arguments but the last form the target name: ["blue", "shark", "all"] resolves
            // "blueshark" with spec "all".
            if (!Resolve(string.Join("", args.Take(args.Length - 1)), out Target target)) return;

            string spec = args[args.Length - 1].ToLowerInvariant();
            List<byte> indexes;
            // Range(1, Count - 1) gives indexes 1 to Count - 1, skipping default skin 0: a preset
            // with 4 skins gives 1, 2, 3, and one with only the default gives an empty list.
            if (spec == "all")
                indexes = Enumerable.Range(1, target.Preset.Skins.Count - 1).Select(i => (byte)i).ToList();
            else if (byte.TryParse(spec, out byte one) && one > 0 && one < target.Preset.Skins.Count)
                indexes = new List<byte> { one };
            else { Commands.Reply(target.Label + ": give an index from 1 to " + (target.Preset.Skins.Count - 1) + " (0 is the default skin), or \"all\"."); return; }

            SetSkins(target, indexes, unlock);
        }

        public static void SetSkins(Target target, IList<byte> indexes, bool unlock)
        {
            SaveManager.LocalSaveObject save = LocalSave;
            if (save == null) { Commands.Reply("The skin save isn't loaded yet."); return; }

            // Only multi-skin locks take a backup, and a failed backup doesn't stop the lock.
            if (!unlock && indexes.Count > 1) Backup("before-lockskin", false);

            foreach (byte index in indexes)
            {
                if (unlock)
                {
                    SaveManager.UnlockSkin(target.ID, index);
                    continue;
                }

                // Locking removes the index from the save lists here, where unlocking goes through
                // SaveManager.UnlockSkin above.
                if (target.IsBoat) save.UnlockedBoatSkins.Remove(index);
                else
                {
                    SavedItemSkin entry = save.UnlockedItemSkins.FirstOrDefault(s => s.ID == target.ID);
                    if (entry != null) entry.SkinsUnlocked.Remove(index);
                    // An item entry left with no unlocked skins is removed from the save.
                    if (entry != null && entry.SkinsUnlocked.Count == 0) save.UnlockedItemSkins.Remove(entry);
                }
            }
            // The save is written once, after every index has been handled.
            SaveManager.SaveLocal();

            // One index shows its skin name from the preset; otherwise the count of requested
            // indexes is shown, including ones that were already in that state.
            string name = indexes.Count == 1 ? target.Preset.Skins[indexes[0]].Name : indexes.Count + " skins";
            Commands.Reply((unlock ? "Unlocked" : "Locked") + " " + target.Label + " " + name + ".");
        }

        // ---------------------------------------------------------------- backups

        private const string BackupPrefix = "skins-";

        /// <summary>
        /// Public fields and [Serializable] let JsonUtility write and read the two lists that
        /// mirror the save.
        /// </summary>
        [Serializable]
        private class SkinBackup
        {
            public List<SavedItemSkin> UnlockedItemSkins = new List<SavedItemSkin>();
            public List<byte> UnlockedBoatSkins = new List<byte>();
        }

        private static string BackupFolder
        {
            get
            {
                string folder = Path.Combine(Commands.DataFolder, "skin-backups");
                // CreateDirectory does nothing when the folder exists, so each read of this
                // property is enough to ensure it.
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>Copies the unlocked skins to a file. Returns false when it can't.</summary>
        public static bool Backup(string reason, bool announce)
        {
            SaveManager.LocalSaveObject save = LocalSave;
            if (save == null) { if (announce) Commands.Reply("The skin save isn't loaded yet."); return false; }

            try
            {
                // New lists are built, so later edits to the save don't change the copy being
                // written.
                SkinBackup data = new SkinBackup
                {
                    UnlockedBoatSkins = new List<byte>(save.UnlockedBoatSkins),
                    UnlockedItemSkins = save.UnlockedItemSkins
                        .Select(s => new SavedItemSkin { ID = s.ID, SkinsUnlocked = new List<byte>(s.SkinsUnlocked) })
                        .ToList(),
                };

                // Names look like "skins-yyyyMMdd-HHmmss-fff-reason.json". The fixed-width
                // timestamp makes name order match time order, and its milliseconds keep two
                // backups made in the same second apart.
                string path = Path.Combine(BackupFolder, BackupPrefix + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + reason + ".json");
                File.WriteAllText(path, JsonUtility.ToJson(data, true));
                Plugin.Log.LogInfo("Skin backup: " + path);
                if (announce) Commands.Reply("Skins backed up (" + Count(data) + " unlocked): " + Path.GetFileName(path));
                // Pruning after the write means the new file counts among the 30 kept.
                Prune();
                return true;
            }
            catch (Exception e)
            {
                // Failures are reported even when announce is false.
                Commands.Reply("Could not back up the skins: " + e.Message);
                return false;
            }
        }

        public static List<string> Backups()
        {
            // Sorting full paths in one folder compares file names, and the fixed-width timestamp
            // makes descending order newest first.
            return Directory.GetFiles(BackupFolder, BackupPrefix + "*.json").OrderByDescending(f => f).ToList();
        }

        public static void Restore(string[] args)
        {
            List<string> backups = Backups();
            if (backups.Count == 0) { Commands.Reply("No skin backups yet. /backupskins makes one."); return; }

            // Numbers are 1-based; a missing or out-of-range number shows the list instead, though
            // any number up to the full count is accepted.
            if (args.Length == 0 || !int.TryParse(args[0], out int index) || index < 1 || index > backups.Count)
            {
                // At most 8 of the newest are listed, each shown without the "skins-" prefix and
                // the extension.
                IEnumerable<string> list = backups.Take(8).Select((f, i) => (i + 1) + ": " + Path.GetFileNameWithoutExtension(f).Substring(BackupPrefix.Length));
                Commands.Reply("Skin backups (newest first): " + string.Join(", ", list) + ". Type /restoreskins <number>.");
                return;
            }

            // Number 1 is the newest backup.
            RestoreFile(backups[index - 1]);
        }

        /// <summary>
        /// Loads a backup back into the save. The current set is backed up first, so restoring
        /// can be undone by restoring the new pre-restore file.
        /// </summary>
        public static void RestoreFile(string file)
        {
            SaveManager.LocalSaveObject save = LocalSave;
            if (save == null) { Commands.Reply("The skin save isn't loaded yet."); return; }

            try
            {
                SkinBackup data = JsonUtility.FromJson<SkinBackup>(File.ReadAllText(file));
                // A null parse result goes to the catch below and is reported like any other read
                // error.
                if (data == null) throw new InvalidDataException("empty file");
                // The pre-restore backup comes after the file has parsed, so a bad file leaves no
                // extra backup; the new backup is now number 1 and restoring it undoes this
                // restore.
                Backup("before-restore", false);
                // Lists missing from the file become empty ones rather than null.
                save.UnlockedBoatSkins = data.UnlockedBoatSkins ?? new List<byte>();
                save.UnlockedItemSkins = data.UnlockedItemSkins ?? new List<SavedItemSkin>();
                SaveManager.SaveLocal();
                Commands.Reply("Restored " + Count(data) + " unlocked skins from " + Path.GetFileName(file) + ".");
            }
            catch (Exception e)
            {
                Commands.Reply("Could not restore " + Path.GetFileName(file) + ": " + e.Message);
            }
        }

        private static int Count(SkinBackup d)
        {
            // An item entry with a null skin list counts as 0.
            return d.UnlockedBoatSkins.Count + d.UnlockedItemSkins.Sum(s => s.SkinsUnlocked == null ? 0 : s.SkinsUnlocked.Count);
        }

        private static void Prune()
        {
            // Skip(30) keeps the 30 newest; files that can't be deleted stay without an error.
            foreach (string old in Backups().Skip(30))
            {
                try { File.Delete(old); }
                catch (Exception) { }
            }
        }
    }
}
