/*
 * Checks the level select screen against the test seed: which levels show as locked or unlocked
 * and how a received item unlocks one, the filter that hides locked levels in every category,
 * cutscenes hidden by default, category slides for collections left out of slot data or whose DLC
 * is not owned, and the hint line that rotates every five seconds.
 */
using IAmYourBeastArchipelago.Core;
using Xunit;

public class LevelSelectTests : GameTest
{
    [Fact]
    public void ReceivedLevelItemsUnlockExactlyTheirLevels()
    {
        Login();
        Actions.Start();
        var story = Actions.Category("Story");
        Assert.Contains("Story 2: unlocked", story);
        Assert.Contains("Story 19: locked", story);
        Assert.Contains("Story 27: unlocked", story);
        Assert.Equal("Story 19 is locked.", Actions.Play("Story 19"));
        // Give sends the item and waits until the tracker reports Main 19 unlocked, so the list is
        // read only after the unlock is applied.
        Give("Story Level 19", () => ProgressTracker.IsUnlocked(new ProgressTracker.LevelKey("Main", 19)));
        Assert.Contains("Story 19: unlocked", Actions.Category("Story"));
        Assert.StartsWith("You play Story 19.", Actions.Play("Story 19"));
    }

    [Fact]
    public void ToggleActiveLevelsHidesLockedLevelsAcrossCategories()
    {
        Login();
        Actions.Start();
        // The toggle is offered only once a category is open.
        Assert.DoesNotContain("Toggle Active Levels", Actions.LevelSelect());
        Actions.Category("Story");
        var filtered = Actions.Click("Toggle Active Levels");
        Assert.DoesNotContain("Story 19", filtered);
        Assert.Contains("Story 2: unlocked", filtered);
        // The filter set in Story stays on in Challenge, and a second click turns it off again,
        // showing the locked level.
        var challenge = Actions.Category("Challenge");
        Assert.DoesNotContain("Challenge 3", challenge);
        Assert.Contains("Challenge 1: unlocked", challenge);
        Assert.Contains("Challenge 3: locked", Actions.Click("Toggle Active Levels"));
    }

    [Fact]
    public void StoryCutscenesStartHiddenAndShowAsWatched()
    {
        Login();
        Actions.Start();
        Assert.DoesNotContain("Prologue", Actions.Category("Story"));
        Assert.Contains("Prologue (cutscene, watched)", Actions.Click("Toggle Cutscenes"));
        // The active-level filter keeps the watched prologue, so a cutscene is never treated as a
        // locked level.
        Actions.Click("Toggle Active Levels");
        Assert.Contains("Prologue (cutscene, watched)", Actions.LevelSelect());
    }

    [Fact]
    public void CategorySlidesFollowSlotDataAndTheDlc()
    {
        Login(seed =>
        {
            // Cold Sweat is left out of the seed and its starting item removed, so its slide must
            // give the not-included reason and refuse the choice.
            seed.SlotData["is_cold_sweat_included"] = false;
            seed.StartingItems.Remove("Cold Sweat Level 1");
        });
        Actions.Start();
        var slides = Actions.Slides();
        Assert.Contains("Story: unlocked", slides);
        Assert.Contains("Cold Sweat: locked (This collection is not included)", slides);
        Assert.Contains("Cold Sweat can't be chosen.", Actions.Category("Cold Sweat"));
        // Dropping DLC ownership gives Quitting Time, which the seed still includes, its own
        // reason, while the other slides keep theirs.
        GameManager.instance.dlc_manager.quittingTimeOwned = false;
        slides = Actions.Slides();
        Assert.Contains("Story: unlocked", slides);
        Assert.Contains("Cold Sweat: locked (This collection is not included)", slides);
        Assert.Contains("Quitting Time: locked (You do not have the Quitting Time DLC, but it is included in this Session.)", slides);
    }

    [Fact]
    public void HintsRotateEveryFiveSecondsThroughRequiredGoals()
    {
        // With no S ranks required, the hints must cover unlocked levels, completed levels out of
        // 3 and bonus objectives out of 2, and none may mention S ranks.
        Login(seed => seed.SlotData["required_s_ranks"] = 0);
        Actions.Start();
        var seen = new System.Collections.Generic.List<string>();
        for (int i = 0; i < 3; i++)
        {
            // Reads at 0, 5 and 10 seconds, one read for each rotation.
            seen.Add(Actions.Hint());
            Actions.Seconds("5");
        }
        Assert.Contains("You currently have 7 levels unlocked", seen);
        Assert.Contains("You have completed 0 levels out of the required 3", seen);
        Assert.Contains("You have completed 0 Bonus Objectives out of the required 2", seen);
        Assert.DoesNotContain(seen, h => h.Contains("S ranks"));
    }
}
