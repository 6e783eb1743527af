/*
 * Tests how trap and other items sent by the server take effect in a running game. Each test logs
 * in (usually into a level) and hands items over with Server.Give or GiveAll. It then waits with
 * Until or moves time on with Actions.Seconds or Frames before checking state. State is read from
 * the Actions.Player summary text and from fields reached through GameManager.instance.player.
 */
using Xunit;

public class TrapTests : GameTest
{
    static PlayerHealthManager Health => GameManager.instance.player.GetHealthManager();
    static Player Player => GameManager.instance.player;

    [Fact]
    public void BleedTrapsBleedTenSecondsApartAndDeathDropsTheRest()
    {
        LoginAndPlay();
        Server.Give("Bleed Trap");
        Server.Give("Bleed Trap");
        Server.Give("Bleed Trap");
        // Three traps arrive together but only one bleed is applied at first, so the others wait
        // their turn.
        Until(() => Health.bleeds == 1);
        Assert.Contains("bleeding", Actions.Player());
        // After 9.5 s the count is still 1; 0.6 s more (10.1 s in all) makes it 2, which pins the
        // spacing between bleeds at ten seconds.
        Actions.Seconds("9.5");
        Assert.Equal(1, Health.bleeds);
        Actions.Seconds("0.6");
        Assert.Equal(2, Health.bleeds);
        // Twenty seconds after death is room for the last queued bleed, so a count still at 2
        // shows dying drops it.
        Actions.Die();
        Actions.Seconds("20");
        Assert.Equal(2, Health.bleeds);
    }

    [Fact]
    public void TrapsReceivedOutsideALevelWaitForTheSpawnOrAreDropped()
    {
        Login();
        // These items are given after login but before Start and Play, so no level is running yet.
        GiveAll("Bleed Trap", "Super Strength", "Immobilizer Trap", "Health Pack", "Air Strike Trap", "Disarm Trap");
        Actions.Start();
        var player = Actions.Play("Story 1");
        // On entering the level, the health pack and super strength have applied, but the
        // immobilizer and air strike are not active.
        Assert.Contains("Health 2/4", player);
        Assert.Contains("super strength", player);
        Assert.DoesNotContain("immobilized", player);
        Assert.Contains("air strikes off", player);
        // The held bleed lands one frame after the level starts.
        Actions.Frames("1");
        Assert.Equal(1, Health.bleeds);
        // The disarm given outside the level marks the next weapon picked up as limited use.
        Actions.Try("Tree Bark");
        Assert.Contains("Weapon: Tree Bark (limited use)", Actions.Player());
    }

    [Fact]
    public void ImmobilizerTrapHoldsThePlayerForThreeSeconds()
    {
        LoginAndPlay();
        Actions.Use("2");
        Server.Give("Immobilizer Trap");
        Until(() => Player.GetImmobilizer().IsImmobilized(), frames: false);
        var state = Actions.Player();
        Assert.Contains("armor 0.75/2", state);
        Assert.Contains("locked on", state);
        Assert.DoesNotContain("sprinting", state);
        // Still held at 2.8 s and released by 3.1 s, which brackets the three-second hold.
        Actions.Seconds("2.8");
        Assert.True(Player.GetImmobilizer().IsImmobilized());
        Actions.Seconds("0.3");
        Assert.Contains("Health 2/4, armor 0.75/2", Actions.Player());
        Assert.DoesNotContain("immobilized", Actions.Player());
    }

    [Fact]
    public void DisarmTossesTheWeaponOrLimitsTheNextOne()
    {
        LoginAndPlay();
        // With nothing in hand, a disarm marks the next pickup as limited use; a second one while
        // Tree Bark is held tosses it.
        GiveAll("Disarm Trap");
        Actions.Frames("2");
        Actions.Try("Tree Bark");
        Assert.Contains("Weapon: Tree Bark (limited use)", Actions.Player());
        Server.Give("Disarm Trap");
        Until(() => Player.GetArmScript().tossed == "Tree Bark");
        Assert.Contains("Weapon: none, tossed: Tree Bark", Actions.Player());
    }

    [Fact]
    public void AirStrikeTrapEnablesOneStrikeWithoutStacking()
    {
        LoginAndPlay();
        Server.Give("Air Strike Trap");
        Until(() => Actions.Player().Contains("air strikes enabled, timer running"), frames: false);
        // A second trap while the timer runs adds nothing: after 3.5 s and then 8.5 s only one
        // strike has spawned.
        GiveAll("Air Strike Trap");
        Actions.Seconds("3.5");
        Assert.Contains("air strikes off, 1 spawned", Actions.Player());
        Actions.Seconds("5");
        Assert.Contains("air strikes off, 1 spawned", Actions.Player());
        Server.Give("Air Strike Trap");
        Until(() => Actions.Player().Contains("air strikes enabled"), frames: false);
        // Completing the level turns air strikes off; starting the next level also resets a strike
        // enabled there.
        Actions.Complete("1");
        Assert.Contains("air strikes off", Actions.Player());
        Actions.Play("Story 1");
        GiveAll("Air Strike Trap");
        Assert.Contains("air strikes enabled", Actions.Player());
        Assert.Contains("air strikes off", Actions.Play("Story 1"));
    }

    [Fact]
    public void HealsAndSuperStrengthApplyInALevel()
    {
        LoginAndPlay(change: seed => { seed.Items["Mystery Filler"] = 250; seed.Items["Mystery Trap"] = 150; });
        GiveAll("Mystery Trap", "Mystery Filler", "Super Strength", "Health Pack", "Helmet", "Poultice Bush");
        Assert.Contains("Health 3.8/4, armor 1/2, slow regen 1.2", Actions.Player());
        Assert.True(Player.superStrength);
        Actions.Seconds("2");
        // Two seconds of regeneration raise health from 3.8 to the cap of 4.
        Assert.Contains("Health 4/4", Actions.Player());
    }
}
