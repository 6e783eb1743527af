/*
 * Checks that picking up weapons and equipment, and kicking, are refused until the matching item
 * has been given. When the slot data turns gating off, they are always allowed. Actions.Try
 * returns a prompt line and then a result line, so the exact asserts check both the prompt shown
 * and the outcome.
 */
using Xunit;

public class WeaponTests : GameTest
{
    [Fact]
    public void LockedWeaponsAreRefusedUntilTheirItemArrives()
    {
        LoginAndPlay();
        var pistol = Actions.Try("Pistol");
        // A locked weapon gets no prompt and the Default highlight, while ungated Tree Bark shows
        // a hover prompt and a minimap icon.
        Assert.Equal("Prompt: (none); highlight Default; no icon.\nYou can't pick up the Pistol.", pistol);
        Assert.StartsWith("Prompt: [E] Tree Bark; highlight Hover; on the minimap.\nYou pick up", Actions.Try("Tree Bark"));
        GiveAll("Pistol");
        Assert.Equal("Prompt: [E] Pistol; highlight Hover; no icon.\nYou pick up the Pistol.", Actions.Try("Pistol"));
        Assert.Contains("Weapon: Pistol", Actions.Player());
    }

    [Fact]
    public void EquipmentIsGatedByItsPromptTheClaymoreByClaymoreMine()
    {
        LoginAndPlay();
        Assert.Equal("Prompt: (none); highlight Default; no icon.\nYou can't pick up the Claymore.", Actions.Try("Claymore"));
        Assert.EndsWith("You can't pick up the Bear Trap.", Actions.Try("Bear Trap"));
        // The Claymore is unlocked by the item named Claymore Mine, and the Bear Trap stays
        // refused.
        GiveAll("Claymore Mine");
        Assert.EndsWith("You pick up the Claymore.", Actions.Try("Claymore"));
        Assert.Contains("equipment: Claymore", Actions.Player());
    }

    [Fact]
    public void KickNeedsItsItemWhenGated()
    {
        LoginAndPlay();
        Assert.Equal("You can't kick.", Actions.Kick());
        GiveAll("Kick");
        Assert.Equal("You kick.", Actions.Kick());
    }

    [Fact]
    public void WithGatingOffEverythingCanBeUsed()
    {
        // Setting both slot data flags to false turns off gating for weapons and for the kick.
        LoginAndPlay(change: seed => { seed.SlotData["are_weapons_unlockable"] = false; seed.SlotData["is_kick_unlock"] = false; });
        Assert.EndsWith("You pick up the Pistol.", Actions.Try("Pistol"));
        Assert.EndsWith("You pick up the Claymore.", Actions.Try("Claymore"));
        Assert.Equal("You kick.", Actions.Kick());
    }
}
