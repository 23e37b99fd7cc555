// Stand-in for the game's items, creatures, skin presets, boat and item tables (Item, Creature, SkinPreset, BoatManager, GameInfo), written for this project's build and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class Item : MonoBehaviour
{
    public byte ID;
    public SkinPreset SkinPreset;
    public bool IsQuestItem;
    private string _name;
    private int _cost;
    private int _worth;
    private Currency _currency;

    internal void Setup(byte id, string name, int cost, int worth, Currency currency)
    {
        ID = id;
        _name = name;
        _cost = cost;
        _worth = worth;
        _currency = currency;
    }

    public string GetName() => _name;
}

public class Creature : MonoBehaviour
{
    public bool IsDrip, IsDead;

    public void SetDrip() => IsDrip = true;

    public void ServerKillOnSpawn() => IsDead = true;
}

public enum Rarity { NONE, COMMON, RARE, LEGENDARY }

[Serializable]
public class ItemSkin
{
    public string Name;
    public Rarity Rarity;
}

public class SkinPreset : ScriptableObject
{
    public List<ItemSkin> Skins = new List<ItemSkin>();
}

public class Boat : MonoBehaviour
{
    public SkinPreset SkinPreset;
}

public static class BoatManager
{
    public static Boat Boat;
}

public static class GameInfo
{
    private static Dictionary<string, Item> _nameToSpawnable = new Dictionary<string, Item>();
    public static Camera CurCamera;
    public static PlayerInput Input;
    public static Item[] ItemWithSkinsforCommands;
    public static Color CommonColor = new Color(0.4f, 0.8f, 0.4f);
    public static Color RareColor = new Color(0.3f, 0.5f, 1f);
    public static Color LegendaryColor = new Color(1f, 0.7f, 0.1f);

    internal static void SetSpawnables(Dictionary<string, Item> table) => _nameToSpawnable = table;

    public static Item GetSpawnable(string name) => _nameToSpawnable.TryGetValue(name.ToLowerInvariant(), out Item item) ? item : null;

    public static Item IDToItem(byte id) => _nameToSpawnable.Values.FirstOrDefault(i => i.ID == id);
}
