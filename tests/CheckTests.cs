/*
 * Plays levels against the test server and reads its log to prove that each level, S rank, snowman
 * and bonus objective check is sent exactly once with the item it holds, that those items take
 * effect in the trackers, that the goal waits for the slot data requirements, and that a seed's
 * save survives a restart and resends the checks a new server lacks.
 */
using System;
using IAmYourBeastArchipelago.Core;
using Xunit;

public class CheckTests : GameTest
{
    /// <summary>
    /// The four log lines one full run of Story 1 must produce, each naming the item found at that
    /// location.
    /// </summary>
    static readonly string[] StoryOneChecks =
    {
        "check: Story Level 1 -> Story Level 3", "check: Story Level 1 - S Rank -> Combat Knife",
        "check: Story Level 1 - Destroy Snowman -> Health Pack", "check: Story Level 1 - Bonus Objective 1 -> Pistol",
    };

    /// <summary>
    /// Shared by two tests; the closing frames give the queued checks time to reach the server
    /// before the caller waits on the log.
    /// </summary>
    void PlayStoryOneFully()
    {
        Actions.Play("Story 1");
        Actions.Snowman();
        Actions.Bonus();
        Actions.Complete("4");
        Actions.Frames("3");
    }

    [Fact]
    public void EachTriggerSendsItsLocationOnceAndItsItemArrives()
    {
        LoginAndPlay("Cold Sweat 1");
        Actions.Complete("2");
        UntilLogged("check: Cold Sweat Level 1 -> nothing");
        Actions.Menu();
        // The second run repeats every check of the first, so the final loop can prove repeats are
        // not sent; the extra Bonus call is what the Bonus Objective 2 line below is expected
        // from.
        PlayStoryOneFully();
        Actions.Bonus();
        PlayStoryOneFully();
        foreach (var line in StoryOneChecks) UntilLogged(line);
        UntilLogged("check: Story Level 1 - Bonus Objective 2 -> Challenge Level 3");
        // Waits until both items found in Story 1, Story Level 3 and Combat Knife, are applied:
        // Story Level 3 shows up as the Main level keyed 3.
        Until(() => ProgressTracker.IsUnlocked(new ProgressTracker.LevelKey("Main", 3)) && WeaponTracker.IsWeaponUnlocked("Combat Knife"));
        // The credits count as Story Level 27, which holds nothing; they are rolled twice so a
        // resend would show in the count.
        Actions.Credits();
        UntilLogged("check: Story Level 27 -> nothing");
        Actions.Credits();
        Actions.Frames("3");
        // Every check line from all runs above must appear exactly once, and none of them reaches
        // the goal.
        foreach (var line in Server.LogLines())
            if (line.StartsWith("check:")) Assert.Equal(1, Logged(line));
        Assert.Equal(0, Logged("goal: Player1"));
    }

    [Fact]
    public void TheGoalIsSentOnceTheRequirementsAreMet()
    {
        // Lowers the goal to two completed levels and one S rank, with no bonus objectives needed.
        LoginAndPlay(change: seed =>
        {
            seed.SlotData["required_levels"] = 2;
            seed.SlotData["required_s_ranks"] = 1;
            seed.SlotData["required_bonus_objectives"] = 0;
        });
        Actions.Complete("4");
        UntilLogged("check: Story Level 1 - S Rank -> Combat Knife");
        // The DLC_2 level is unlocked straight in the tracker; since the goal stays unsent after
        // completing it, it does not count toward the two levels, and Story 2 then makes the
        // second.
        ProgressTracker.unlockedLevels.Add(new ProgressTracker.LevelKey("DLC_2", 1));
        Actions.Play("DLC_2 1");
        Actions.Complete("0");
        Actions.Frames("5");
        Assert.Equal(0, Logged("goal: Player1"));
        Actions.Play("Story 2");
        Actions.Complete("0");
        UntilLogged("goal: Player1");
    }

    [Fact]
    public void TheSeedsSaveKeepsProgressAndResendsWhatTheServerLacks()
    {
        // A fresh seed name gives this test a save file of its own, as the save is named after the
        // seed.
        var seedName = Guid.NewGuid().ToString("N");
        Login(seedName: seedName);
        Actions.Start();
        PlayStoryOneFully();
        foreach (var line in StoryOneChecks) UntilLogged(line);
        // Leaves the level, disconnects and stops the server, so after the boot only the seed's
        // save holds the progress.
        Actions.Title();
        Actions.Click("Disconnect");
        Server.Dispose();

        Actions.Boot();
        StartServer(seedName: seedName);
        Assert.Contains("Successfully connected", Connect());
        // The new server starts without these checks, so the lines that reappear are resent from
        // the save, which also restores the one completed level.
        foreach (var line in StoryOneChecks) UntilLogged(line);
        Assert.Equal(1, ProgressTracker.CompletedCount);
        // Connecting again to a server that now has the checks must not send them a second time.
        Actions.Click("Disconnect");
        Connect();
        Actions.Frames("5");
        foreach (var line in StoryOneChecks) Assert.Equal(1, Logged(line));
    }
}
