/*
 * Routes each received multiworld item to the code that applies it, choosing by numeric ID band.
 * Below 100 unlocks a level, 100–199 queues a trap, 200–299 gives filler and 300–399 unlocks a
 * weapon. Items at 400 or above are ignored.
 */
using IAmYourBeastArchipelago.Core;
using IAmYourBeastArchipelago;

namespace IAmYourBeastArchipelago.Archipelago;

public static class ArchipelagoItemHandler
{
    public static void HandleItem(string itemName, int itemId)
    {
        // Bands are tested in ascending order, so ID 150 fails this test and lands in HandleTrap.
        // Negative IDs also fall into the level band.
        if (itemId < 100)
        {
            HandleLevel(itemName);
        }
        else if (itemId < 200)
        {
            HandleTrap(itemName);
        }
        else if (itemId < 300)
        {
            HandleFiller(itemName);
        }
        else if (itemId < 400)
        {
            WeaponTracker.UnlockWeapon(itemName);
        }
    }

    private static void HandleLevel(string name)
    {
        ProgressTracker.UnlockLevel(name);
    }

    private static void HandleTrap(string name)
    {
        Plugin.Log.LogInfo($"Sending trap: {name}");
        // Names must match exactly; an unknown trap name is logged but queues nothing.
        switch (name)
        {
            case "Bleed Trap":
                ArchipelagoTrapManager.QueueTrap(TrapType.BleedTrap);
                break;
            case "Immobilizer Trap":
                ArchipelagoTrapManager.QueueTrap(TrapType.ImmobilizerTrap);
                break;
            case "Disarm Trap":
                ArchipelagoTrapManager.QueueTrap(TrapType.DisarmTrap);
                break;
            case "Air Strike Trap":
                ArchipelagoTrapManager.QueueTrap(TrapType.AirStrikeTrap);
                break;
        }
       
    }

    private static void HandleFiller(string name)
    {
        // Super Strength is the one filler sent through the trap queue; every other filler name
        // goes to healing.
        if (name == "Super Strength")
        {
            ArchipelagoTrapManager.QueueTrap(TrapType.SuperStrength);
        }
        else
        {
            HealthManager.ApplyHeal(name);
        }
    }
}
