using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DevToolsUnlocked;

/// <summary>
/// The commands that act on players and the world: /god, /heal, /hurt, /kill, /bring, /goto,
/// /money and /island. Each gets the arguments without the command's name and without "confirm".
/// </summary>
internal static class WorldTools
{
    private const float DefaultDamage = 25f;

    /// <summary>The one who asked: the friend whose request is running, else the local player.</summary>
    private static Player Asker => Remote.Requester != null ? Remote.Requester : Player.LocalPlayer;

    /// <summary>
    /// The arguments, joined by spaces, name the players: none means the asker, "all" every player,
    /// anything else a SteamName in any case. Returns null, after replying, when no player has that
    /// name.
    /// </summary>
    private static List<Player> Who(string[] args)
    {
        string name = string.Join(" ", args);
        if (string.IsNullOrEmpty(name)) return Asker != null ? [Asker] : [];
        List<Player> players = PlayerManager.Players.Where(p => p != null).ToList();
        if (name.Equals("all", StringComparison.OrdinalIgnoreCase)) return players;
        List<Player> named = players.Where(p => string.Equals(p.SteamName, name, StringComparison.OrdinalIgnoreCase)).ToList();
        if (named.Count == 0) Commands.Reply("No player called \"" + name + "\" is in the game.");
        return named.Count > 0 ? named : null;
    }

    private static string Names(IEnumerable<Player> players) => string.Join(", ", players.Select(p => p.SteamName));

    private static void Usage(string name)
    {
        Commands.Reply("Usage: " + Commands.ByName[name].Usage);
    }

    public static void God(string[] args)
    {
        List<Player> players = Who(args);
        if (players == null) return;
        foreach (Player p in players) p.GodMode = !p.GodMode;
        List<Player> on = players.Where(p => p.GodMode).ToList();
        List<Player> off = players.Where(p => !p.GodMode).ToList();
        Commands.Reply("God mode " + (on.Count > 0 ? "on: " + Names(on) : "") + (on.Count > 0 && off.Count > 0 ? "; " : "") + (off.Count > 0 ? "off: " + Names(off) : "") + ".");
    }

    public static void Heal(string[] args)
    {
        List<Player> players = Who(args);
        if (players == null) return;
        foreach (Player p in players)
        {
            p.Health = p.MaxHealth;
            p.Hunger = p.MaxHunger;
        }
        Commands.Reply("Healed " + Names(players) + ".");
    }

    public static void Hurt(string[] args)
    {
        // A first argument that is a number is the amount; otherwise every argument names the player.
        float amount = DefaultDamage;
        if (args.Length > 0 && float.TryParse(args[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float given))
        {
            amount = given;
            args = args.Skip(1).ToArray();
        }
        Harm(args, "Hurt", p => p.TakeDamage(amount), " (" + amount + ")");
    }

    public static void Kill(string[] args) => Harm(args, "Killed", p => p.Die(), "");

    /// <summary>Players in god mode are spared, and the reply names them.</summary>
    private static void Harm(string[] args, string verb, Action<Player> harm, string detail)
    {
        List<Player> players = Who(args);
        if (players == null) return;
        List<Player> hit = players.Where(p => !p.GodMode).ToList();
        hit.ForEach(harm);
        List<Player> spared = players.Where(p => p.GodMode).ToList();
        Commands.Reply((hit.Count > 0 ? verb + " " + Names(hit) + detail + "." : "Nobody was harmed.")
            + (spared.Count > 0 ? " Spared (god mode): " + Names(spared) + "." : ""));
    }

    public static void Bring(string[] args)
    {
        if (args.Length == 0) { Usage("bring"); return; }
        List<Player> players = Who(args);
        if (players == null) return;
        // Where /spawn puts things: 2 units in front of the asker's camera.
        Transform cam = Commands.AskerCamera();
        if (cam == null) return;
        foreach (Player p in players) p.Teleport(cam.position + cam.forward * 2f);
        Commands.Reply("Brought " + Names(players) + ".");
    }

    public static void GoTo(string[] args)
    {
        if (args.Length == 0) { Usage("goto"); return; }
        List<Player> players = Who(args);
        if (players == null || Asker == null) return;
        Asker.Teleport(players[0].transform.position + new Vector3(1f, 0f, 0f));
        Commands.Reply(Asker.SteamName + " went to " + players[0].SteamName + ".");
    }

    public static void Money(string[] args)
    {
        if (args.Length == 0 || !int.TryParse(args[0], out int amount)) { Usage("money"); return; }
        bool euro = args.Length > 1 && args[1].Equals("euro", StringComparison.OrdinalIgnoreCase);
        MoneyManager.AddMoney(amount, euro ? Currency.Euro : Currency.Dollar);
        Commands.Reply((amount < 0 ? "Removed " : "Added ") + Math.Abs(amount) + (euro ? " euro." : " dollars."));
    }

    private static readonly System.Random Random = new();

    public static void Island(string[] args)
    {
        if (args.Length == 0) { Usage("island"); return; }
        // Names as /islands lists them; IslandNames starts at build index 1.
        List<string> names = Commands.IslandNames();
        string wanted = string.Join("", args);
        List<int> matches = Enumerable.Range(0, names.Count)
            .Where(i => wanted.Equals("mini", StringComparison.OrdinalIgnoreCase)
                ? names[i].IndexOf("mini", StringComparison.OrdinalIgnoreCase) >= 0
                : names[i].Equals(wanted, StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (matches.Count == 0)
        {
            Commands.Reply("No island called \"" + wanted + "\". Islands: " + string.Join(", ", names) + ".");
            return;
        }
        int index = matches[Random.Next(matches.Count)];
        Commands.Reply("Taking everyone to " + names[index] + ".");
        Server.Instance.LoadScene(index + 1);
    }
}
