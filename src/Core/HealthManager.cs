/*
 * Applies Archipelago heal items and death-link kills to the current player. Both methods act only
 * while PlayerHelper reports the player is actively in a level; otherwise a heal is dropped, not
 * queued. ApplyHeal looks up the received name in healItems and applies an instant heal, plus slow
 * regeneration when slowAmount is above zero.
 */
using IAmYourBeastArchipelago.Helpers;
using System.Collections.Generic;

namespace IAmYourBeastArchipelago.Core
{
    public class HealItem
    {
        public string APName;
        public float baseAmount;
        public float slowAmount;
        public PlayerHealthManager.HealthType healthType;

    }

    /// <summary>
    /// HealItem fields: APName is the received item name, baseAmount is the instant heal,
    /// slowAmount is the extra slow regeneration, and healthType is the pool being healed.
    /// </summary>
    public static class HealthManager
    {
        //Manage Health and Death
        public static List<HealItem> healItems = new List<HealItem>
        {
            new HealItem { APName = "Poultice Bush", baseAmount = 0.3f, slowAmount = 1.2f, healthType = PlayerHealthManager.HealthType.BODY },
            new HealItem { APName = "Health Pack", baseAmount = 1.5f, slowAmount = 0f, healthType = PlayerHealthManager.HealthType.BODY },
            new HealItem { APName = "Helmet", baseAmount = 1f, slowAmount = 0f, healthType = PlayerHealthManager.HealthType.HEAD },
            new HealItem { APName = "Bulletproof Vest", baseAmount = 2f, slowAmount = 0f, healthType = PlayerHealthManager.HealthType.HEAD }
        };

        public static bool isDeathLinkDeath = false;
        public static bool pendingDeathLinkKill = false;
        public static int deathCount = 0;
        /// <summary>
        /// Names not in healItems are ignored; the first matching entry wins.
        /// </summary>
        public static void ApplyHeal(string name)
        {
            if (PlayerHelper.IsPlayerActivelyInLevel() == false)
            {
                return;
            }

            foreach (HealItem item in healItems)
            {
                if (item.APName == name)
                {
                    Player player = GameManager.instance?.player;
                    player.GetHealthManager().IncreaseHealth(item.healthType, item.baseAmount, true); 
                    if (item.slowAmount > 0f)
                    {
                        player.GetHealthManager().AddToSlowHealthRegen(item.slowAmount);
                    }
                    return;
                }
            }
        }

        public static void KillPlayer()
        {
            // The flag is raised before the level check and cleared again on the early return, so
            // it stays true only when damage is actually dealt.
            isDeathLinkDeath = true;
            if (PlayerHelper.IsPlayerActivelyInLevel() == false)
            {
                isDeathLinkDeath = false;
                return;
            }
            
            Player player = GameManager.instance?.player;
            // 999 damage is far above any health value in healItems, so this is meant to be
            // lethal.
            player.GetHealthManager().Damage(999f, true, false);
        }
    }
}
