// Stand-in for the game's cheat commands and their switch (DazedCommands, ClientSettings), written for this project's build and tests.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

public static class ClientSettings
{
    public static bool CheatsEnabled;

    public static void ToggleCheats(bool to) => CheatsEnabled = to;
}

public static class DazedCommands
{
    // Commands that only answer with a chat line naming them.
    private static readonly string[] Others =
    {
        "oneshot", "grill", "boat", "killallcreatures", "killalldripcreatures", "resetallcreatures",
        "resetalldripcreatures", "finishgame", "unlockachievements", "lockachievements",
    };

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsServerCommand(string fullCommand)
    {
        if (!fullCommand.StartsWith("/")) return false;
        if (!ClientSettings.CheatsEnabled)
        {
            ChatManager.ChatMessage("Cheats are disabled.");
            return true;
        }
        string name = fullCommand.Substring(1).Split(' ')[0].ToLowerInvariant();
        switch (name)
        {
            case "addmoney": MoneyManager.AddMoney(9999, Currency.Dollar); break;
            case "removemoney": MoneyManager.AddMoney(-9999, Currency.Dollar); break;
            case "godmode": foreach (Player p in PlayerManager.Players) p.GodMode = !p.GodMode; break;
            case "nextisland": MoveIsland(1); break;
            case "previsland": MoveIsland(-1); break;
            case "allskins": AllSkins(); break;
            case "noskins": NoSkins(); break;
            case "killboss":
                Server.Instance.Spawned.Select(g => g.GetComponent<Creature>()).First(c => c != null && c.name.StartsWith("boss")).ServerKillOnSpawn();
                break;
            default:
                ChatManager.ChatMessage(Others.Contains(name) ? name + ": done (cheat)" : "Unknown command: /" + name);
                break;
        }
        return true;
    }

    private static void MoveIsland(int step)
    {
        int index = SceneManager.GetActiveScene().buildIndex + step;
        Server.Instance.LoadScene(Math.Max(1, Math.Min(SceneManager.sceneCountInBuildSettings - 1, index)));
    }

    private static void AllSkins()
    {
        foreach (Item item in GameInfo.ItemWithSkinsforCommands)
            for (int i = 1; i < item.SkinPreset.Skins.Count; i++) SaveManager.UnlockSkin(item.ID, (byte)i);
        for (int i = 1; i < BoatManager.Boat.SkinPreset.Skins.Count; i++) SaveManager.UnlockSkin(255, (byte)i);
        SaveManager.SaveLocal();
    }

    private static void NoSkins()
    {
        SaveManager.Current.UnlockedBoatSkins.Clear();
        SaveManager.Current.UnlockedItemSkins.Clear();
        SaveManager.SaveLocal();
    }
}
