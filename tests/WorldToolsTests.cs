/*
 * Runs the island and player tools through chat and checks the active scene, player health, death,
 * God mode and positions, and the dollar and euro balances. Player commands act on the sender, on
 * a named player whose name matches regardless of case, or on everyone with "all"; bad names and
 * missing arguments are answered in the chat.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests;

public class WorldToolsTests : GameTest
{
    [Fact]
    public void IslandTakesEveryoneToTheNamedOrAMiniIsland()
    {
        Say("/islands");
        Assert.Equal("Islands: StarterIsland, CoralReef, MiniIslandA, MiniIslandB. Use /island <name>.", Last);
        Say("/island coralreef");
        Assert.Equal("Coral Reef", SceneManager.GetActiveScene().name);
        // "MINI" matches regardless of case and picks a scene whose name starts with "Mini
        // Island".
        Say("/island MINI");
        Assert.StartsWith("Mini Island", SceneManager.GetActiveScene().name);
        Say("/island atlantis");
        Assert.Equal("No island called \"atlantis\". Islands: StarterIsland, CoralReef, MiniIslandA, MiniIslandB.", Last);
        Say("/island");
        Assert.Equal("Usage: /island <scene>|mini", Last);
    }

    [Fact]
    public void PlayerToolsActOnTheAskerANamedPlayerOrEveryone()
    {
        Say("/god");
        Assert.Equal("God mode on: Host.", Last);
        // 30 from 100 leaves 70; without an amount 25 is dealt (70 to 45), and the host in God
        // mode is spared.
        Say("/hurt 30 FRIEND");
        Assert.Equal(70, World.Friend.Health);
        Say("/hurt all");
        Assert.Equal("Hurt Friend (25). Spared (god mode): Host.", Last);
        Assert.Equal(45, World.Friend.Health);
        Say("/heal friend");
        Assert.Equal(100, World.Friend.Health);
        // /kill all kills Friend, but the host in God mode lives.
        Say("/kill all");
        Assert.True(World.Friend.IsDead);
        Assert.False(World.Local.IsDead);
        // "all" toggles each player: Friend turns on and the host turns off.
        Say("/god all");
        Assert.Equal("God mode on: Friend; off: Host.", Last);

        // /bring puts Friend at (0, 1, 2), and /goto then puts the host at (1, 1, 2).
        Say("/bring friend");
        Assert.Equal(new Vector3(0, 1, 2), World.Friend.transform.position);
        Say("/goto Friend");
        Assert.Equal(new Vector3(1, 1, 2), World.Local.transform.position);
    }

    [Fact]
    public void AnUnknownPlayerOrAMissingArgumentIsAnswered()
    {
        Say("/kill nobody");
        Assert.Equal("No player called \"nobody\" is in the game.", Last);
        Assert.False(World.Local.IsDead);
        Say("/bring");
        Assert.Equal("Usage: /bring <player|all>", Last);
    }

    [Fact]
    public void MoneyAddsOrRemovesDollarsOrEuro()
    {
        Say("/money 100");
        Say("/money -40");
        Say("/money 20 euro");
        // 100 minus 40 leaves 60 dollars, and the euro amount is kept separately.
        Assert.Equal((60, 20), (MoneyManager.Dollars, MoneyManager.Euros));
        Assert.Equal("Added 20 euro.", Last);
        Say("/money lots");
        Assert.Equal("Usage: /money <amount> [euro]", Last);
    }
}
