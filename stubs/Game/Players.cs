// Stand-in for the game's players, kill scores and money (Player, PlayerManager, KillScore, MoneyManager), written for this project's build and tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using FishNet.Object;
using UnityEngine;

public class Player : NetworkBehaviour
{
    public static Player LocalPlayer;
    public string SteamName;
    public Transform CamObject;
    public KillScore KillScore = new KillScore();
    public float Health = 100f, MaxHealth = 100f, Hunger = 100f, MaxHunger = 100f;
    public bool GodMode, IsDead;

    public bool BlockInputs { [MethodImpl(MethodImplOptions.NoInlining)] get => ChatManager.IsTyping || PauseManager.IsPaused; }

    public void TakeDamage(float amount)
    {
        Health -= amount;
        if (Health <= 0f) Die();
    }

    public void Die()
    {
        IsDead = true;
        Health = 0f;
    }

    public void Teleport(Vector3 position) => transform.position = position;

    private void Update()
    {
        if (this != LocalPlayer) return;
        bool free = BlockInputs;
        Cursor.lockState = free ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = free;
    }
}

public static class PlayerManager
{
    public static List<Player> Players = new List<Player>();
}

public class KillScoreBonus
{
    public string Name;
}

public class KillScore
{
    public List<string> Shown = new List<string>();

    public void AddKillScore(string reason, int score, List<KillScoreBonus> bonuses) =>
        Shown.Add(reason + " +" + score + " (" + string.Join(", ", bonuses.Select(b => b.Name)) + ")");
}

public static class KillScoreCalculator
{
    private static readonly string[][] Tiers =
    {
        new[] { "First Catch", "Quick Reel" },
        new[] { "Drip", "Combo", "Long Shot" },
        new[] { "Boss Slayer", "Untouched", "Legendary Catch" },
    };

    public static List<KillScoreBonus> GetAllBonuses(int tier) => Tiers[tier].Select(n => new KillScoreBonus { Name = n }).ToList();
}

public enum Currency { Dollar, Euro }

public static class MoneyManager
{
    public static int Dollars, Euros;

    public static void AddMoney(int amount, Currency currency)
    {
        if (currency == Currency.Euro) Euros = Math.Max(0, Euros + amount);
        else Dollars = Math.Max(0, Dollars + amount);
    }
}
