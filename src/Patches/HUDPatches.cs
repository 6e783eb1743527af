/*
 * Hides locked weapons and equipment in the HUD and flips the level-select hide flag. IsUnlocked
 * looks up weapons by display name and equipment by prompt text in WeaponTracker, and treats any
 * other interactable as unlocked.
 */
using HarmonyLib;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;

namespace IAmYourBeastArchipelago.Patches;

public static class HUDPatches
{
    private static bool IsUnlocked(PlayerInteractable pickup)
    {
        if (pickup is WeaponPickup gun) return WeaponTracker.isWeaponUnlocked[gun.GetDisplayName()];
        if (pickup is Equipment.EquipmentPickup eq)
        {
            // The prompt text "Claymore" is stored under the key "Claymore Mine".
            if (eq.GetPromptDescription() == "Claymore") return WeaponTracker.isWeaponUnlocked["Claymore Mine"];
            return WeaponTracker.isWeaponUnlocked[eq.GetPromptDescription()];
        }

        return true;
    }

    [HarmonyPatch]
    [HarmonyPatch(typeof(HUDGPSIconPickup))]
    [HarmonyPatch(nameof(HUDGPSIconPickup.SetPickup))]
    public static class HUDDisablePickupPatch
    {
        private static bool Prefix(PlayerInteractable pickup)
        {
            if (IsUnlocked(pickup) || !SlotData.AreWeaponsUnlockable)
            {
                return true;
            }
            
            // Returning false skips the original SetPickup, so a locked pickup gets no GPS icon.
            return false;
        }
    }

    [HarmonyPatch]
    [HarmonyPatch(typeof(HUDInteractionPrompt), nameof(HUDInteractionPrompt.RefreshHighlight))]
    private class SuppressPromptPatch
    {
        private static bool Prefix(ref PlayerInteractable interactable)
        {
            if (!IsUnlocked(interactable))
            {
                // Nulling the argument makes the original method run as if nothing were
                // highlighted.
                interactable = null;
            }

            return true;
        }
    }

    [HarmonyPatch]
    [HarmonyPatch(typeof(UILevelSelectButtonList), nameof(UILevelSelectButtonList.RefreshHideStoryButtons))]
    private class ChangeDefaultHiddenSettingPatch
    {
        private static bool Prefix(ref bool hide)
        {
            // Inverts the caller's flag before the original method runs.
            hide = !hide;
            return true;
        }
    }
}
