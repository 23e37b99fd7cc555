/*
 * Runs commands through Say and checks the chat replies, the spawnables.txt file under
 * Commands.DataFolder, spawned creatures, money and skin saves. Game commands run with cheats
 * switched on for a single line, and cheats return to their previous state afterwards. Destructive
 * commands wait for a confirm word and write a skin backup before they change anything. An
 * exception from a game command becomes a chat reply.
 */
using System.IO;
using System.Linq;
using DevToolsUnlocked;
using Xunit;

namespace Tests;

public class CommandTests : GameTest
{
    [Fact]
    public void HelpListsBothGroupsAndThePanelKey()
    {
        Say("/help");
        Assert.Contains("<b>Game:</b> /spawn <item>, /spawndead <creature>", Chat);
        Assert.Contains("<b>DevToolsUnlocked:</b> /help, /items [filter]", Chat);
        Assert.Contains("The panel (F8) lists them all.", Last);
    }

    [Fact]
    public void ItemsFiltersTheNamesAndWritesTheFullList()
    {
        Say("/items rod");
        // The filter "rod" matches only fishingrod among the seven item names.
        Assert.Contains("1 of 7 items: fishingrod", Chat);
        string[] file = File.ReadAllLines(Path.Combine(Commands.DataFolder, "spawnables.txt"));
        // The file has eight lines while the chat counts seven items; each item line holds nine
        // fields separated by " | ".
        Assert.Equal(8, file.Length);
        Assert.Contains("fishingrod | 1 | Fishing Rod | item | 5 | Item | Item | 50 Dollar | 10", file);
        Assert.Contains("shark | 20 | Shark | creature | 0 | Item | Item,Creature | 0 Euro | 120", file);
        Assert.Contains("mapfragment | 4 | Map Fragment | quest item | 0 | Item | Item | 0 Dollar | 0", file);
    }

    [Fact]
    public void SpawnPutsTheCreatureInFrontOfTheCamera()
    {
        Say("/spawn Shark");
        Say("/spawndead tuna");
        Say("/spawndrip tuna");
        Say("/spawndripdead shark");
        var spawned = World.Server.Spawned.Select(g => g.GetComponent<Creature>()).ToArray();
        // The first spawn, from /spawn Shark, appears at (0, 1, 2), which shows that the name is
        // matched regardless of case.
        Assert.Equal(new UnityEngine.Vector3(0, 1, 2), spawned[0].transform.position);
        // The four commands set the two flags in order: "dead" sets IsDead and "drip" sets IsDrip.
        Assert.Equal([(false, false), (true, false), (false, true), (true, true)], spawned.Select(c => (c.IsDead, c.IsDrip)));
    }

    [Fact]
    public void SpawnRefusesUnknownNamesAndItemsAsCreatures()
    {
        // bait is a known item but not a creature, so /spawndead refuses it; an unknown name
        // points to /items, and neither spawns anything.
        Say("/spawndead bait");
        Assert.Equal("bait isn't a creature: only /spawn works for it.", Last);
        Say("/spawn unicorn");
        Assert.Equal("No item called \"unicorn\". /items lists the names.", Last);
        Assert.Empty(World.Server.Spawned);
    }

    [Fact]
    public void ShowKillScoresAddsEveryBonusTier()
    {
        Say("/showkillscores");
        // Three tiers are shown, and the third starts "All killscores 2 +100".
        Assert.Equal(3, World.Local.KillScore.Shown.Count);
        Assert.StartsWith("All killscores 2 +100", World.Local.KillScore.Shown[2]);
    }

    [Fact]
    public void AGameCommandRunsWithCheatsOnForThatLineOnly()
    {
        // With cheats off, /addmoney still sets 9999 dollars, and cheats are off again afterwards;
        // when they were already on, they stay on.
        Say("/addmoney");
        Assert.Equal(9999, MoneyManager.Dollars);
        Assert.False(ClientSettings.CheatsEnabled);

        ClientSettings.ToggleCheats(true);
        Say("/removemoney");
        Assert.Equal(0, MoneyManager.Dollars);
        Assert.True(ClientSettings.CheatsEnabled);
    }

    [Fact]
    public void ADestructiveGameCommandNeedsConfirmAndBacksUpTheSkinsFirst()
    {
        // Without confirm, only the description and the prompt are shown, and item 1's skins are
        // kept.
        Say("/noskins");
        Assert.Equal("/noskins: Locks every skin (wipes your skin save). Type <b>/noskins confirm</b> to run it.", Last);
        Assert.NotEmpty(SkinTools.Owned(1));

        // The confirm word matches regardless of case; a "-before-noskins.json" backup is written
        // and item 1's skins are cleared.
        Say("/noskins CONFIRM");
        Assert.Empty(SkinTools.Owned(1));
        Assert.Single(SkinTools.Backups(), f => f.EndsWith("-before-noskins.json"));
    }

    [Fact]
    public void TheAchievementSwitchIsCheckedBeforeConfirm()
    {
        // The achievement switch is off by default, so the command is refused even with confirm.
        Say("/unlockachievements confirm");
        Assert.StartsWith("/unlockachievements changes your real Steam achievements and is off.", Last);
        Assert.DoesNotContain("done", Chat);
    }

    [Fact]
    public void AGameCommandThatThrowsIsReportedInTheChat()
    {
        // The reply names the exception type, and both the cheats flag and chat typing are reset
        // afterwards.
        Say("/killboss");
        Assert.Equal("/killboss failed: InvalidOperationException. Check the name with /items or /skins.", Last);
        Assert.False(ClientSettings.CheatsEnabled);
        Assert.False(ChatManager.IsTyping);
    }
}
