using IAmYourBeastArchipelago.Helpers;
using UnityEngine;
using BepInEx.Logging;

namespace IAmYourBeastArchipelago.Core
{
    public enum TrapType
    {
        BleedTrap,
        SuperStrength,
        DisarmTrap,
        ImmobilizerTrap,
        AirStrikeTrap
    }

    /// <summary>
    /// Outside a level, bleed, super strength and disarm traps are stored for later. Immobilizer
    /// and air strike traps are dropped.
    /// </summary>
    public static class ArchipelagoTrapManager
    {
        //Traps enqueued before the coroutine stops need to be ran in the Pending Trap function

        //since Traps from YourBeast can be applied as the level is being loaded 
        private static int pendingBleedTraps;
        private static bool pendingSuperStrength;
        private static int pendingDisarmTraps;

        // This strength trap applied before health manager fires will stay active until the level is restarted
        //the issue: we cannot use count because game needs to clear Superstrength after ending once

        // These can be applied without issue in Level
        private const float ImmobilizeDamage = 0.25f;
        private const float ImmobilizeDuration = 3f;

        private static bool bleedCoroutineRunning;

        private static ManualLogSource Log => Plugin.Log;

        public static void QueueTrap(TrapType trap)
        {
            //Apply these trap at any point
            //have an enqueue method to apply these things at the next OnBeginPlay
                //also leave open the possibility for them to finish applying here
                //if this plugin is loaded as the level starts?

            if (PlayerHelper.IsPlayerActivelyInLevel())
            {
                ApplyTrapNow(trap, GameManager.instance.player);
                return;
            }

            switch (trap)
            {
                case TrapType.BleedTrap:
                    pendingBleedTraps++;
                    break;
                case TrapType.SuperStrength:
                    // A bool, so several super strength traps received while away collapse into
                    // one.
                    pendingSuperStrength = true;
                    break;
                case TrapType.DisarmTrap:
                    pendingDisarmTraps++;
                    break;
                default:
                    break;
            }
        }

        private static void ApplyTrapNow(TrapType trap, Player player)
        {
            
            switch (trap)
            {
                case TrapType.SuperStrength:
                    player.SetSuperStrength(true);
                    break;
                case TrapType.BleedTrap:
                    // A running bleed coroutine picks up the extra count. Otherwise one is
                    // started.
                    pendingBleedTraps++;
                    EnsureBleedCoroutineRunning();
                    break;
                case TrapType.DisarmTrap:
                    //we need a weapon to be equipped for this trap
                    CoroutineRunner.Instance.StartCoroutine(ApplyDisarmNextFrame(player));
                    break;
                case TrapType.ImmobilizerTrap:
                    //1) PlayerMovement.TriggerTimedLockOn(playerPosition, 0.25f, false) - the telegraph
                    //2) PlayerHealthManager.Damage(0.25f, doNothing: true, healIfDead: false) - the "oww I tried to move" damage
                    //3) PlayerMovement.EndSprint() - only if currently sprinting
                    //4) PlayerImmobilizer.AddImmobilizer(source, true, false, false, false) - the lock itself
                    //5) PlayerMovement.ResetUprightMovement()
                    PlayerMovement movementScript = player.GetMovementScript();
                    // The lock-on telegraph reuses ImmobilizeDamage (0.25) as its time value.
                    movementScript.TriggerTimedLockOn(player.GetPosition(), ImmobilizeDamage, false);
                    player.GetHealthManager().Damage(ImmobilizeDamage, true, false);
                    movementScript.EndSprint();
                    // The returned source handle is what ReleaseImmobilizerAfterDelay reduces
                    // after 3 seconds.
                    PlayerImmobilizerSource immobilizeSource = player.GetImmobilizer().AddImmobilizer(CoroutineRunner.Instance.gameObject, true, false, false, false);
                    movementScript.ResetUprightMovement();
                    CoroutineRunner.Instance.StartCoroutine(ReleaseImmobilizerAfterDelay(player, immobilizeSource, ImmobilizeDuration));
                    break;
                case TrapType.AirStrikeTrap:
                    //To prevent constant landmines spamming the map, don't stack
                    StartAirStrike();
                    break;
                default:
                    break;
            }
        }

        public static void ApplyPendingTraps(Player player)
        {
            // With no player, the pending counts are kept.
            if (player == null) return;

            //Clearing the Superstrength in level changes doesn't work
            if (pendingSuperStrength)
            {
                player.SetSuperStrength(true);
                pendingSuperStrength = false;
            }

            // Pending disarms are not applied here. They wait for NotifyWeaponEquipped.
            if (pendingBleedTraps > 0)
            {
                EnsureBleedCoroutineRunning();
            }

        }

        public static void NotifyWeaponEquipped(WeaponPickup pickup)
        {
            if (pickup == null) return;

            if (pendingDisarmTraps > 0)
            {
                // A pending disarm makes the next equipped weapon limited-use instead of tossing
                // it. One pending disarm is consumed per equip.
                pickup.SetLimitedUse();
                pendingDisarmTraps--;
            }
        }

        private static void EnsureBleedCoroutineRunning()
        {
            // This guard keeps a single coroutine draining the counter, so bleeds never overlap.
            if (bleedCoroutineRunning) return;
            bleedCoroutineRunning = true;
            CoroutineRunner.Instance.StartCoroutine(ApplyStackedBleed());
        }

        //Since the Bleed Trap can only inflict one at a time, we have this cycle waiting to take care of stacked ones.
        private static System.Collections.IEnumerator ApplyStackedBleed()
        {
            while (pendingBleedTraps > 0)
            {
                Player player = GameManager.instance?.player;

                // Player died: Discard the remaining count and shut the coroutine down
                if (player == null || player.GetHealthManager() == null || player.GetHealthManager().IsDead())
                {
                    // Death discards every queued bleed. The cleared flag lets the next trap start
                    // a new coroutine.
                    pendingBleedTraps = 0;
                    bleedCoroutineRunning = false;
                    yield break;
                }

                pendingBleedTraps--;
                player.GetHealthManager().StartBleeding(false);
                // Bleeds are spaced 10 seconds apart. Three stacked traps start bleeding at 0, 10
                // and 20 seconds.
                yield return new WaitForSeconds(10f);
            }
            bleedCoroutineRunning = false;
        }

        private static System.Collections.IEnumerator ReleaseImmobilizerAfterDelay(Player player, PlayerImmobilizerSource source, float delay)
        {
            yield return new WaitForSeconds(delay);

            Player currentPlayer = GameManager.instance?.player;
            // The immobilizer is released only if the same player is still current. A replaced
            // player's source is left alone.
            if (currentPlayer == player && player.GetImmobilizer() != null)
            {
                player.GetImmobilizer().ReduceImmobilizer(source);
            }
        }

        //DisarmTrap
        private static System.Collections.IEnumerator ApplyDisarmNextFrame(Player player)
        {
            // This waits one frame before reading the equipped weapon.
            yield return null;

            bool hasWeapon = player.GetArmScript().IsWeaponEquipped();

            // Defer the disarm until a weapon is actually equipped
            if (!hasWeapon)
            {
                // With no weapon equipped, the trap becomes a pending disarm. It later applies as
                // limited-use on the next equip, not as a toss.
                pendingDisarmTraps++;
                yield break;
            }

            WeaponPickup currentWeapon = player.GetArmScript().GetEquippedWeapon();

            player.GetArmScript().TossWeapon(currentWeapon);
        }

        // Call this on the Archipelago disconnect
        public static void ResetTraps()
        {
            // A bleed coroutine still waiting sees zero after its wait and stops on its own.
            pendingBleedTraps = 0;
            pendingSuperStrength = false;
            pendingDisarmTraps = 0;
        }

        // AirStrikeTrap
        public static void StartAirStrike()
        {
            LevelController levelController = GameManager.instance?.levelController;
            if (levelController == null) return;

            AirStrikeController airStrikeController = levelController.GetAirStrikeController();
            if (airStrikeController == null) return;

            // Already running in this wave
            if (airStrikeController.IsEnabled()) return;

            // Already queued
            if (Patches.AirStrikePatches.IsAirStrikeEnabled) return;

            //Not normally a way to do this, and since exclusive to shuffles probably not intended to be reachable
            //so push as a save state instead of touching game logic. Then UnoperatedLandmine picks up the change
            Patches.AirStrikePatches.SetAirStrikeEnabled(true);
            airStrikeController.Start();
            airStrikeController.StartSpawnTimer();
        }
    }
}
