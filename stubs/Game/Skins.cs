// Stand-in for the game's local skin save (SaveManager, SavedItemSkin), written for this project's build and tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[Serializable]
public class SavedItemSkin
{
    public byte ID;
    public List<byte> SkinsUnlocked;
}

public static class SaveManager
{
    public class LocalSaveObject
    {
        public List<byte> UnlockedBoatSkins = new List<byte>();
        public List<SavedItemSkin> UnlockedItemSkins = new List<SavedItemSkin>();
    }

    private static LocalSaveObject _curLocalSave;

    internal static LocalSaveObject Current => _curLocalSave;

    internal static void NewSave() => _curLocalSave = new LocalSaveObject();

    // Item ID 255 is the boat.
    public static void UnlockSkin(byte itemId, byte skinIndex)
    {
        List<byte> owned = _curLocalSave.UnlockedBoatSkins;
        if (itemId != 255)
        {
            SavedItemSkin entry = _curLocalSave.UnlockedItemSkins.FirstOrDefault(s => s.ID == itemId);
            if (entry == null) _curLocalSave.UnlockedItemSkins.Add(entry = new SavedItemSkin { ID = itemId, SkinsUnlocked = new List<byte>() });
            owned = entry.SkinsUnlocked;
        }
        if (!owned.Contains(skinIndex)) owned.Add(skinIndex);
    }

    public static void SaveLocal()
    {
        Directory.CreateDirectory("GameSave");
        File.WriteAllText(Path.Combine("GameSave", "local.json"), JsonUtility.ToJson(_curLocalSave, true));
    }
}
