/*
 * Tests death link through the test server: deaths count against the amnesty from slot data, a
 * death from another player kills the local one without echoing or counting, and with death link
 * off neither direction works.
 */
using IAmYourBeastArchipelago.Core;
using Xunit;

public class DeathLinkTests : GameTest
{
    [Fact]
    public void EveryAmnestyThDeathSendsADeathLink()
    {
        LoginAndPlay();
        // With the amnesty of 2 that ConnectionTests reads from slot data, the first death sends
        // nothing, the second sends one death link and the third starts a new count.
        Assert.Equal("You die. The level is FAILED.", Actions.Die());
        Actions.Play("Story 1");
        Actions.Die();
        UntilLogged("deathlink: Player1");
        Actions.Play("Story 1");
        Actions.Die();
        Actions.Frames("5");
        Assert.Equal(1, Logged("deathlink: Player1"));
    }

    [Fact]
    public void AReceivedDeathLinkKillsThePlayerWithoutSendingBack()
    {
        LoginAndPlay(change: seed => seed.SlotData["deathlink_amnesty"] = 1);
        Server.SendDeathLink("Someone");
        Until(() => GameManager.instance.player.GetHealthManager().IsDead());
        Assert.Contains("Level FAILED", Actions.Player());
        Actions.Frames("5");
        Assert.Equal(0, Logged("deathlink: Player1"));
        // The received death leaves the local death count at zero.
        Assert.Equal(0, HealthManager.deathCount);
    }

    [Fact]
    public void WithDeathLinkOffNothingIsSentOrReceived()
    {
        LoginAndPlay(change: seed => { seed.SlotData["death_link_enabled"] = false; seed.SlotData["deathlink_amnesty"] = 1; });
        Server.SendDeathLink("Someone");
        Actions.Frames("10");
        Assert.DoesNotContain("dead", Actions.Player());
        Actions.Die();
        Actions.Frames("5");
        Assert.Equal(0, Logged("deathlink: Player1"));
    }
}
