/*
 * Tests pickup location checks: individual pickups send one check each except excluded ones,
 * pickups in stages not yet reached are still gathered, grouped mode sends one check when enough
 * pickups are used, other modes send none, highlights mark checked pickups across reconnects, and
 * minimap icon colours follow slot data.
 */
using IAmYourBeastArchipelago.Core;
using System.Linq;
using Xunit;

public class PickupTests : GameTest
{
    /// <summary>
    /// Counts log lines from either pickup mode: single pickups are named Pickup N, the grouped one
    /// Collect Pickups.
    /// </summary>
    int PickupChecks() => Server.LogLines().Count(l => l.Contains(" - Pickup") || l.Contains(" - Collect Pickups"));

    [Fact]
    public void IndividualPickupsLeaveExcludedOnesOut()
    {
        LoginAndPlay("Story 19", seed => seed.StartingItems.Add("Story Level 19"));
        // Three pickups are used but only two checks may reach the log, one of them Pickup 9, so
        // one of those used is excluded.
        Actions.Use("1");
        Actions.Use("9");
        Actions.Use("10");
        UntilLogged("check: Story Level 19 - Pickup 9 -> nothing");
        Assert.Equal(1, Logged("check: Story Level 19 - Pickup 1 -> nothing"));
        Assert.Equal(2, PickupChecks());
    }

    [Fact]
    public void LimboPickupsAreGatheredStageByStageInactiveOnesIncluded()
    {
        LoginAndPlay("Story 3", seed => seed.StartingItems.Add("Story Level 3"));
        // A pickup whose stage is not yet active is still listed and, once used, sends its check.
        Assert.Contains("3. Health Pack: highlight Default, no icon, stage not reached", Actions.Pickups());
        Actions.Use("3");
        UntilLogged("check: Story Level 3 - Pickup 3 -> nothing");
    }

    [Fact]
    public void GroupedPickupsAreOneCheckAtTheTargetLessTolerance()
    {
        // Story 19 is added too, so it can be played in the second half of the test.
        LoginAndPlay("Story 21", seed => { seed.StartingItems.AddRange(new[] { "Story Level 21", "Story Level 19" }); seed.SlotData["pickup_locations"] = "grouped"; });
        // Six used pickups send nothing; after the seventh and eighth the one grouped check is
        // sent, and the later frames prove it is sent only once.
        for (int i = 1; i <= 6; i++) Actions.Use(i.ToString());
        Actions.Frames("5");
        Assert.Equal(0, PickupChecks());
        Actions.Use("7");
        Actions.Use("8");
        UntilLogged("check: Story Level 21 - Collect Pickups -> nothing");
        Actions.Frames("5");
        Assert.Equal(1, PickupChecks());
        // Story 19's excluded pickup 9 does not count toward its target of 9.
        Actions.Menu();
        Actions.Play("Story 19");
        for (int i = 1; i <= 9; i++) Actions.Use(i.ToString());
        // Nine used pickups leave Story 19's group unfinished; the tenth completes it and sends
        // its check.
        Assert.False(ProgressTracker.IsPickupComplete(0, new ProgressTracker.LevelKey("Main", 19)));
        Actions.Use("10");
        UntilLogged("check: Story Level 19 - Collect Pickups -> nothing");
    }

    [Fact]
    public void OtherPickupSettingsSendNoChecks()
    {
        // With pickup_locations set to none, only the level check arrives.
        LoginAndPlay(change: seed => seed.SlotData["pickup_locations"] = "none");
        Actions.Use("1");
        Actions.Complete("0");
        UntilLogged("check: Story Level 1 -> Story Level 3");
        Assert.Equal(0, PickupChecks());
    }

    [Fact]
    public void HighlightsShowWhatIsCheckedAcrossReconnects()
    {
        LoginAndPlay("Story 2");
        // Every pickup starts Cyan, and a used one turns Green at once, before the server log
        // shows its check.
        Assert.All(Actions.Pickups().Split('\n'), line => Assert.Contains("highlight Cyan", line));
        Actions.Use("1");
        Assert.StartsWith("1. Health Pack: highlight Green", Actions.Pickups());
        UntilLogged("check: Story Level 2 - Pickup 1 -> Kick");
        Actions.Title();
        Actions.Click("Disconnect");
        // After disconnecting and connecting again the checked pickup is Green once more, while
        // the unused ones stay Cyan.
        Connect();
        Actions.Start();
        Actions.Play("Story 2");
        Assert.StartsWith("1. Health Pack: highlight Green", Actions.Pickups());
        Assert.Contains("2. Armor: highlight Cyan", Actions.Pickups());
    }

    [Fact]
    public void MinimapIconsFollowTheMinimapType()
    {
        LoginAndPlay();
        var tinted = Actions.Pickups();
        // With the seed's default settings each icon is tinted by pickup kind; with minimap_type
        // set to default, icons and the health icon prefab stay white.
        Assert.Contains("1. Health Pack: highlight Cyan, icon RGB(0.165, 0.635, 0.282)", tinted);
        Assert.Contains("2. Armor: highlight Cyan, icon RGB(0.035, 0.302, 0.604)", tinted);
        Actions.Title();
        Actions.Click("Disconnect");
        // The server is stopped so LoginAndPlay can start a new one with changed slot data.
        Server.Dispose();
        LoginAndPlay(change: seed => seed.SlotData["minimap_type"] = "default");
        Assert.Contains("2. Armor: highlight Cyan, icon white", Actions.Pickups());
        Assert.Equal("white", GameData.HealthIconPrefab.GetComponent<UnityEngine.UI.RawImage>().color.ToString());
    }
}
