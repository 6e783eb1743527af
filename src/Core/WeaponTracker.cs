using System.Collections.Generic;
using UnityEngine;

namespace IAmYourBeastArchipelago.Core
{
    public static class WeaponTracker
    {
        /// <summary>
        /// Tree Bark starts unlocked. Every other weapon needs its item.
        /// </summary>
        public static Dictionary<string, bool> isWeaponUnlocked = new Dictionary<string, bool>
        {
            { "Tree Bark", true },
            { "Kick", false },
            { "Combat Knife", false },
            { "Pistol", false },
            { "Shotgun", false },
            { "Assault Rifle", false },
            { "Sniper Rifle", false },
            { "Bear Trap", false },
            { "RPG", false },
            { "Claymore Mine", false },
            { "Riot Shield", false }
        };
        public static void UnlockWeapon(string weaponName)
        {
            // Names not in the table are ignored.
            if (isWeaponUnlocked.ContainsKey(weaponName))
            {
                isWeaponUnlocked[weaponName] = true;
            }
        }

        public static bool IsWeaponUnlocked(string name)
        {
            // With these slot options off, the weapon is always available. Names missing from the
            // table also count as unlocked.
            // The claymore's prompt description is "Claymore"; its entry is "Claymore Mine".
            if (name == "Claymore") name = "Claymore Mine";
            if (name == "Kick" && !Archipelago.SlotData.IsKickUnlock) return true;
            if (!Archipelago.SlotData.AreWeaponsUnlockable) return true;

            bool check; 
            if (!isWeaponUnlocked.TryGetValue(name, out check))
                return true; 
            return check;
        }
    }
}
