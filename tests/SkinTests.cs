/*
 * Runs the skin commands through chat and checks the result through SkinTools.Owned(id), the owned
 * skin indices of one item, and SkinTools.Backups(), the backup files. Covers the /skins listing,
 * unlocking and locking with their argument errors, manual backups and numbered restores, pruning
 * to thirty backups, and the slot machine's forced prize with /roll.
 */
using System.IO;
using System.Linq;
using System.Threading;
using DevToolsUnlocked;
using Xunit;

namespace Tests;

public class SkinTests : GameTest
{
    [Fact]
    public void SkinsListsEachSkinWithItsState()
    {
        Say("/skins fishing rod");
        // "fishing rod" with a space finds the item. Each entry gives the index, the name, the
        // rarity in its colour and the state: default, owned, locked or unobtainable.
        Assert.Equal("<b>Fishing Rod</b> skins: 0 Default <color=#AAAAAA>NONE</color> (default), 1 Carbon <color=#66CC66>COMMON</color> (owned), "
            + "2 Coral <color=#4C80FF>RARE</color> (locked), 3 Golden <color=#FFB21A>LEGENDARY</color> (locked), 4 Prototype <color=#AAAAAA>NONE</color> (unobtainable)", Last);
    }

    [Fact]
    public void UnlockAndLockChangeTheSave()
    {
        Say("/unlockskin 1 2");
        Assert.Equal("Unlocked Fishing Rod Coral.", Last);
        Say("/unlockskin boat all");
        // The boat's skins are kept under id 255, and "all" unlocks 1, 2 and 3.
        Assert.Equal<byte>([1, 2, 3], SkinTools.Owned(255).OrderBy(b => b));
        Say("/lockskin boat 2");
        Assert.Equal<byte>([1, 3], SkinTools.Owned(255).OrderBy(b => b));
        Say("/lockskin hat all");
        Assert.Empty(SkinTools.Owned(2));
        // Only the "all" lock writes a "-before-lockskin" backup; the single-index lock before it
        // wrote none, and the next "all" lock writes a second one.
        Assert.Single(SkinTools.Backups(), f => f.EndsWith("-before-lockskin.json"));
        Say("/lockskin boat all");
        Assert.Equal(2, SkinTools.Backups().Count(f => f.EndsWith("-before-lockskin.json")));
        Say("/unlockskin fishingrod 5");
        // Fishing Rod has indices 0 to 4, so 5 is refused; a missing index gets the usage line.
        Assert.Equal("Fishing Rod: give an index from 1 to 4 (0 is the default skin), or \"all\".", Last);
        Say("/lockskin fishingrod");
        Assert.Equal("Usage: /lockskin <item|boat> <index|all>", Last);
    }

    [Fact]
    public void ARestoreBringsABackupBackAndCanBeUndone()
    {
        Say("/restoreskins");
        Assert.Equal("No skin backups yet. /backupskins makes one.", Last);
        Say("/backupskins");
        Assert.Matches(@"^Skins backed up \(3 unlocked\): skins-\d{8}-\d{6}-\d{3}-manual\.json$", Last);
        Say("/unlockskin hat all");
        // Backup names carry milliseconds, and the restore below writes its own backup, so the
        // pause keeps the two names apart.
        Thread.Sleep(10);

        Say("/restoreskins");
        Assert.Matches(@"^Skin backups \(newest first\): 1: \d{8}-\d{6}-\d{3}-manual. Type /restoreskins <number>.$", Last);
        // Restore 1 brings back the manual backup (3 unlocked). Its own backup of the state before
        // it is then the newest, so restore 1 again undoes it (5 unlocked).
        Say("/restoreskins 1");
        Assert.StartsWith("Restored 3 unlocked skins from skins-", Last);
        Assert.Equal<byte>([2], SkinTools.Owned(2));
        Say("/restoreskins 1");
        Assert.StartsWith("Restored 5 unlocked skins from", Last);
        Assert.Equal(3, SkinTools.Owned(2).Count);
    }

    [Fact]
    public void BackupsKeepTheThirtyNewest()
    {
        Directory.CreateDirectory(BackupFolder);
        // Thirty old files named 000000 to 000029; after one more backup, thirty remain and
        // 000000, the oldest, is gone.
        for (int i = 0; i < 30; i++) File.WriteAllText(Path.Combine(BackupFolder, "skins-20200101-0000" + i.ToString("00") + "-old.json"), "{}");
        Say("/backupskins");
        Assert.Equal(30, SkinTools.Backups().Count);
        Assert.DoesNotContain(SkinTools.Backups(), f => f.EndsWith("000000-old.json"));
    }

    [Fact]
    public void SlotsForcesTheNextRollsPrize()
    {
        Say("/slots fishingrod 3");
        // Index 3 is the Golden skin, and the prize holds for every roll until /slots off.
        Assert.Equal("Every slot machine roll now wins <b>Fishing Rod Golden</b> (LEGENDARY) until /slots off.", Last);
        Say("/slotpool");
        Assert.Contains("Slot pool (3 collections, common/rare/legendary skins): Fishing Rod 1/1/1, Hat 1/1/1, Boat 1/1/1", Chat);
        Assert.Equal("Forced prize (/slots): Fishing Rod Golden (LEGENDARY)", Last);

        Say("/roll");
        // A second /roll while one is running is refused; after 3 seconds the forced skin is won
        // and index 3 is owned.
        Say("/roll");
        Assert.Equal("The slot machine is already rolling.", Last);
        Wait(3);
        Assert.Equal("Host won Fishing Rod Golden!", Last);
        Assert.Contains((byte)3, SkinTools.Owned(1));

        Say("/slots off");
        Assert.Null(Commands.ForcedPrize());
    }

    [Fact]
    public void SlotsRefusesSkinsTheMachineCantRoll()
    {
        // Each refusal leaves no forced prize: index 4 is unobtainable, 9 is past index 4, and a
        // missing index gets the usage line.
        Say("/slots fishing rod 4");
        Assert.Equal("Prototype is a default/unobtainable skin: the slot machine can't roll it.", Last);
        Say("/slots fishingrod 9");
        Assert.Equal("Fishing Rod has skins 0 to 4.", Last);
        Say("/slots boat");
        Assert.StartsWith("Usage: /slots", Last);
        Assert.Null(Commands.ForcedPrize());

        // With the island's slot machine destroyed, /roll gets a reply instead of a roll.
        UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectsOfType<SlotMachine>()[0].gameObject);
        Say("/roll");
        Assert.Equal("There's no slot machine on this island.", Last);
    }
}
