// Stand-in for the game's skin slot machine (SlotMachine, SlotMachineManager), written for this project's build and tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SlotMachine : MonoBehaviour
{
    private static SlotMachine _instance;
    public static Item[] AvailableItems;
    public static bool IsRolling, ExcludeBoat;
    private float _endsAt;
    private Player _player;
    private Item _item;
    private byte _skin;

    private void Awake() => _instance = this;

    // A null item is the boat.
    internal static void Begin(Player player, Item item, byte skin)
    {
        IsRolling = true;
        _instance._endsAt = Time.time + 3f;
        _instance._player = player;
        _instance._item = item;
        _instance._skin = skin;
    }

    private void Update()
    {
        if (!IsRolling || Time.time < _endsAt) return;
        IsRolling = false;
        SkinPreset preset = _item != null ? _item.SkinPreset : BoatManager.Boat.SkinPreset;
        SaveManager.UnlockSkin(_item != null ? _item.ID : (byte)255, _skin);
        SaveManager.SaveLocal();
        ChatManager.ChatMessage(_player.SteamName + " won " + (_item != null ? _item.GetName() : "Boat") + " " + preset.Skins[_skin].Name + "!");
    }
}

public static class SlotMachineManager
{
    private static Item _cheatItem;
    private static byte _cheatSkinIndex = 255;
    private static readonly System.Random Random = new System.Random();

    public static void SetCheatSkin(Item item, byte index)
    {
        _cheatItem = item;
        _cheatSkinIndex = index;
    }

    public static void RollRandom(Player player)
    {
        if (_cheatSkinIndex != 255)
        {
            SlotMachine.Begin(player, _cheatItem, _cheatSkinIndex);
            return;
        }
        var prizes = new List<(Item item, SkinPreset preset)>();
        prizes.AddRange(SlotMachine.AvailableItems.Where(i => i.SkinPreset != null).Select(i => (i, i.SkinPreset)));
        if (!SlotMachine.ExcludeBoat && BoatManager.Boat != null) prizes.Add((null, BoatManager.Boat.SkinPreset));
        var skins = prizes.SelectMany(p => p.preset.Skins.Select((s, i) => (p.item, s, index: (byte)i))).Where(x => x.s.Rarity != Rarity.NONE).ToList();
        var won = skins[Random.Next(skins.Count)];
        SlotMachine.Begin(player, won.item, won.index);
    }
}
