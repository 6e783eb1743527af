/*
 * Harmony patches that bind the game's progress, unlock, menu and pickup logic to an Archipelago
 * session. Postfixes on level data pass completions, snowman kills, high grades and bonus
 * objectives to ProgressTracker. Unlock queries, category slides and level buttons are answered
 * from ProgressTracker and SlotData instead of the game's own progress. Weapon and equipment
 * pickups are gated by WeaponTracker, and traps and death-link kills are applied on spawn and per
 * health update. The save path is redirected per seed. AirStrikePatches holds a flag that forces
 * air strikes on until a spawn, a level completion or an air strike spawn clears it.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using IAmYourBeastArchipelago.Helpers;
using UnityEngine;

namespace IAmYourBeastArchipelago.Patches
{
    [HarmonyPatch(typeof(Progress.LevelData), nameof(Progress.LevelData.SetLevelCompleted))]
    public static class LevelCompletePatch
    {
        /// <summary>
        /// Runs after the game marks the level complete, so the check sees the updated level data.
        /// Any forced air strike is cleared before the check is sent.
        /// </summary>
        static void Postfix(Progress.LevelData __instance)
        {
            if (__instance == null) return;
            AirStrikePatches.SetAirStrikeEnabled(false);

            ProgressTracker.SendLevelCheck(__instance);
        }
    }

    [HarmonyPatch(typeof(Progress.LevelData), nameof(Progress.LevelData.SetSnowmanDestroyed))]
    public static class SnowmanDestroyedPatch
    {
        static void Postfix(Progress.LevelData __instance)
        {
            if (__instance == null) return;

            ProgressTracker.SendSnowmanCheck(__instance);
        }
    }

    [HarmonyPatch(typeof(UILevelCompleteTimeScoreBar), nameof(UILevelCompleteTimeScoreBar.Update))]
    public static class GradeUpdatePatch
    {
        /// <summary>
        /// Runs on every score bar Update, so while the grade stays at 4 or higher the same level
        /// data is passed to SendMaxGradeCheck each frame.
        /// </summary>
        static void Postfix()
        {
            LevelInformation levelInfo =
                GameManager.instance.levelController.GetInformationSetter().GetInformation();

            if (levelInfo == null) return;

            var levelData = GameManager.instance.progressManager.GetLevelData(levelInfo);
            if (levelData == null) return;

            if (levelData.GetCurrentGrade() >= 4)
            {
                ProgressTracker.SendMaxGradeCheck(levelData);
            }
        }
    }

    [HarmonyPatch(typeof(Progress.LevelData), "IncreaseCurrentBonusObjective")]
    public static class BonusObjectiveIncreasePatch
    {
        // Prefix captures pre-increment value
        static void Prefix(Progress.LevelData __instance, out int __state)
        {
            // Harmony carries __state from this prefix to the postfix of the same call. For
            // example, if 1 is captured here, SendBonusObjectiveCheck receives 1, the value from
            // before the original method ran.
            __state = __instance.GetCurrentBonusObjectiveIndex();
        }

        static void Postfix(Progress.LevelData __instance, int __state)
        {
            ProgressTracker.SendBonusObjectiveCheck(__instance, __state);
        }
    }


    [HarmonyPatch(typeof(SceneInformation), nameof(SceneInformation.IsUnlocked))]
    public static class LevelUnlockGatePatch
    {
        /// <summary>
        /// Replaces the game's answer entirely. Every missing piece of data yields locked, and for
        /// a real level the result comes only from ProgressTracker, keyed by category and ID.
        /// </summary>
        static void Postfix(SceneInformation __instance, ref bool __result)
        {
            if (__instance == null)
            {
                __result = false;
                return;
            }

            // Scene info that is not a LevelInformation, such as a cutscene entry, always reads as
            // locked.
            var levelInfo = __instance as LevelInformation;
            if (levelInfo == null)
            {
                __result = false;
                return;
            }

            var progress = GameManager.instance?.progressManager;
            if (GameManager.instance == null || progress == null)
            {
                __result = false;
                return;
            }

            var levelData = progress.GetLevelData(levelInfo);
            if (levelData == null)
            {
                __result = false;
                return;
            }

            var key = new ProgressTracker.LevelKey(levelData.GetCategory(), levelData.GetID());
            __result = ProgressTracker.IsUnlocked(key);
        }
    }

    [HarmonyPatch(typeof(Progress.ProgressManager), nameof(Progress.ProgressManager.IsCutsceneWatched))]
    public static class MarkAllCutscenesWatchedPatch
    {
        static void Postfix(ref bool __result)
        {
            // Every cutscene reports as watched, whatever the game recorded.
            __result = true;
        }
    }

    [HarmonyPatch(typeof(PlayerSpawner), "Spawn")]
    public static class ApplyPendingTrapsOnSpawnPatch
    {
        static void Postfix()
        {
            Player player = GameManager.instance?.player;
            // With no player present, nothing is applied on this spawn.
            if (player == null) return;
            ArchipelagoTrapManager.ApplyPendingTraps(player);
        }
    }

    [HarmonyPatch(typeof(PlayerArmManager), nameof(PlayerArmManager.EquipWeapon))]
    public static class DisarmPatch
    {
        static void Prefix(WeaponPickup pickup)
        {
            // Runs before the original EquipWeapon, so the trap manager sees the pickup before the
            // weapon is equipped.
            ArchipelagoTrapManager.NotifyWeaponEquipped(pickup);
        }
    }

    [HarmonyPatch(typeof(PlayerMovement), nameof(PlayerMovement.CanKick))]
    public static class KickPatch
    {
        static void Postfix(ref bool __result)
        {
            // Only narrows the game's answer: kicking is blocked when the kick-unlock option is on
            // and Kick is still locked. Otherwise the game's result stands.
            if (!WeaponTracker.isWeaponUnlocked["Kick"] && SlotData.IsKickUnlock)
            {
                __result = false;
            }
        }
    }

    [HarmonyPatch(typeof(PlayerHealthManager), nameof(PlayerHealthManager.Update))]
    public static class DeathLinkRecievePatch
    {
        private static void Postfix()
        {
            if (HealthManager.pendingDeathLinkKill)
            {
                // The flag is cleared before KillPlayer, so each pending kill is consumed by a
                // single update.
                HealthManager.pendingDeathLinkKill = false;
                HealthManager.KillPlayer();
            }
        }
    }

    [HarmonyPatch(typeof(PlayerSpawner), nameof(PlayerSpawner.Spawn))]
    public static class DisableAirStrikePatch
    {
        static void Prefix()
        {
            // Clears any forced air strike before a player spawns, so the flag never outlasts a
            // spawn.
            if (AirStrikePatches.IsAirStrikeEnabled)
            {
                AirStrikePatches.SetAirStrikeEnabled(false);
            }
        }
    }

    [HarmonyPatch(typeof(SaveSystem), nameof(SaveSystem.GetSaveStateFilePath))]
    public static class SaveLocationOverridePatch
    {
        /// <summary>
        /// Resolves to a folder beside the persistent data path, not inside it.
        /// </summary>
        private static string ApSaveFolder =>
            System.IO.Path.Combine(Application.persistentDataPath, "..", "ArchipelagoSaves");

        /// <summary>
        /// Returning false skips the game's own path logic. Each seed gets its own file, and while
        /// disconnected every lookup returns the same fixed dummy file.
        /// </summary>
        static bool Prefix(ref string __result)
        {
            // CreateDirectory does nothing when the folder already exists, so it can run on every
            // lookup.
            System.IO.Directory.CreateDirectory(ApSaveFolder);
            string fileName = ArchipelagoManager.IsConnected
                ? $"IAYBSave_{ArchipelagoManager.Seed}.sav"
                : "IAYBSave_Dummy.sav";
            __result = System.IO.Path.Combine(ApSaveFolder, fileName);
            return false;
        }
    }

    [HarmonyPatch(typeof(UILevelSelectCategorySlide), nameof(UILevelSelectCategorySlide.RefreshValues))]
    public static class CategoryUnlockUIPatch
    {
        /// <summary>
        /// Collection slides open according to slot data, not game progress. On the Quitting Time
        /// slide the missing-DLC message takes precedence over "not included", and only the last
        /// branch clears locked.
        /// </summary>
        static void Postfix(UILevelSelectCategorySlide __instance)
        {
            string collectionName = __instance.GetLevelCollection().GetDisplayName();
            // Collection names outside the five listed ones count as included and fall through to
            // the unlock branch.
            bool notIncluded = collectionName switch
            {
                "Story" => !SlotData.IsStoryIncluded,
                "Challenge" => !SlotData.IsChallengeIncluded,
                "Support Group" => !SlotData.IsSupportGroupIncluded,
                "Cold Sweat" => !SlotData.IsColdSweatIncluded,
                "Quitting Time" => !SlotData.IsQuittingTimeIncluded,
                _ => false
            };
            DLCManager dlcManager = GameManager.instance?.dlc_manager;
            bool quittingDLC = dlcManager.Is_QUITTING_TIME_DLC_Unlocked();
            // In this branch and the next, the slide keeps whatever locked state the game set and
            // only its text changes.
            if (collectionName == "Quitting Time" && SlotData.IsQuittingTimeIncluded && !quittingDLC)
            {
                __instance.lockedText.text = "You do not have the Quitting Time DLC, but it is included in this Session.";
            }
            else if (notIncluded)
            {
                __instance.lockedText.text = "This collection is not included";
            }
            else
            {
                // Unlocking sets both anchors explicitly, so the slide looks open whatever
                // RefreshValues chose.
                __instance.locked = false;
                if (__instance.lockedAnchor != null) __instance.lockedAnchor.SetActive(false);
                if (__instance.unlockedAnchor != null) __instance.unlockedAnchor.SetActive(true);
            }
        }
    }

    [HarmonyPatch(typeof(UIStartScreenRoot), nameof(UIStartScreenRoot.StartSceneTransition))]
    public static class SkipTutorialPatch
    {
        static void Postfix()
        {
            // Redirects the first transition fade found to the level select scene, so starting the
            // game goes there instead of its original destination.
            UISceneTransitionFade transition = UnityEngine.Object.FindObjectOfType<UISceneTransitionFade>();
            if (transition != null)
            {
                transition.SetDestination("Scenes/UI/Menus/LevelSelect");
            }
        }
    }

    [HarmonyPatch(typeof(UIStartScreenRoot), nameof(UIStartScreenRoot.StartGame))]
    public static class DisableStartPatch
    {
        static bool Prefix()
        {
            // Returning false cancels StartGame, so without a session the game does not start and
            // the reason appears in the connect window.
            if (ArchipelagoManager.IsConnected)
            {
                return true;
            }
            UIHelpers.DisplayMessage("You have to connect to an Archipelago session before staring the game.", true);
            return false;
        }
    }

    [HarmonyPatch(typeof(UIHintDisplay), "Start")]
    class UIHintDisplay_Start_Patch
    {
        static void Postfix(UIHintDisplay __instance)
        {
            var traverse = Traverse.Create(__instance);
            // Reaches the private timeBeforeRefresh field by reflection and sets it to 5.
            traverse.Field("timeBeforeRefresh").SetValue(5f);
        }
    }

    [HarmonyPatch(typeof(HintManager), nameof(HintManager.GetCurrentHint))]
    public static class HintOverridePatch
    {
        static void Postfix(ref string __result)
        {
            // Discards the game's hint. Each call also advances HintHelper's rotation, so
            // successive hints cycle through the progress lines.
            __result = HintHelper.GetCurrentHint();
        }
    }

    public static class ToggleActiveLevels
    {
        /// <summary>
        /// Set once the clone exists; ToggleButtonActivatePatch then shows it only while the root
        /// is in SELECTING mode.
        /// </summary>
        public static GameObject clonedButton;

        /// <summary>
        /// When true, only levels that ProgressTracker reports as unlocked keep visible buttons.
        /// When false, every level button is shown.
        /// </summary>
        public static bool disableLevels;

        public static void ApplyFilter(UILevelSelectionRoot root)
        {
            UILevelSelectButtonList buttonList = root.GetButtonList();
            if (buttonList == null) return;

            IReadOnlyList<UILevelSelectButton> buttons = buttonList.GetButtonList();
            foreach (var button in buttons)
            {
                // Buttons that are not levels are never hidden or shown by the filter.
                if (button.info is not LevelInformation levelInfo) continue;

                if (disableLevels)
                {
                    Progress.LevelData levelData = GameManager.instance.progressManager.GetLevelData(levelInfo);
                    // A level button whose level data is missing keeps its current visibility.
                    if (levelData != null)
                    {
                        var key = new ProgressTracker.LevelKey(levelData.GetCategory(), levelData.GetID());
                        button.gameObject.SetActive(ProgressTracker.IsUnlocked(key));
                    }
                }
                else
                {
                    button.gameObject.SetActive(true);
                }
            }

            // Navigation is rebuilt after the visibility changes so that it matches the buttons
            // now shown.
            buttonList.RefreshButtonNavigation();
        }

        [HarmonyPatch(typeof(UILevelSelectionRoot), "Start")]
        private class AddToggleButtonPatch
        {
            private static void Postfix(UILevelSelectionRoot __instance)
            {
                GameObject originalToggleObj = __instance.toggleCutsceneButton;
                if (originalToggleObj == null) return;

                Transform parent = originalToggleObj.transform.parent;

                // The name check stops a second clone from being added when Start runs again under
                // the same parent.
                if (parent.Find("Toggle Active Levels") != null) return;

                GameObject clone = UnityEngine.Object.Instantiate(originalToggleObj, parent);
                clone.name = "Toggle Active Levels";
                clone.transform.SetSiblingIndex(originalToggleObj.transform.GetSiblingIndex() + 1);

                // Includes inactive children. Each setter is disabled and given the fixed text, so
                // the copied label shows the new name.
                FleeceTextSetter[] textSetters = clone.GetComponentsInChildren<FleeceTextSetter>(true);
                foreach (var setter in textSetters)
                {
                    setter.enabled = false;
                    setter.ForceText("Toggle Active Levels");
                }

                UnityEngine.UI.Button btn = clone.GetComponent<UnityEngine.UI.Button>();
                // A fresh click event drops the listeners copied from the cutscene toggle, so
                // clicking the clone only flips the filter.
                btn.onClick = new UnityEngine.UI.Button.ButtonClickedEvent();
                btn.onClick.AddListener(() =>
                {
                    disableLevels = !disableLevels;
                    Plugin.Log.LogInfo($"Disable Levels: {disableLevels}");
                    ApplyFilter(__instance);
                });

                // Starts hidden; the Update patch switches it on while selecting.
                clone.SetActive(false);

                clonedButton = clone;
            }
        }

        [HarmonyPatch(typeof(UILevelSelectionRoot), "Update")]
        private class ToggleButtonActivatePatch
        {
            private static void Postfix(UILevelSelectionRoot __instance)
            {
                if (clonedButton != null)
                    clonedButton.SetActive(__instance.mode == UILevelSelectionRoot.Mode.SELECTING);
            }
        }

        [HarmonyPatch(typeof(UILevelSelectionRoot), "SelectCategory")]
        private class ReapplyFilterOnSelectCategoryPatch
        {
            private static void Postfix(UILevelSelectionRoot __instance)
            {
                // Reapplies the filter after each category change, but only while the filter is
                // on.
                if (disableLevels)
                    ApplyFilter(__instance);
            }
        }

        [HarmonyPatch(typeof(LevelInformation), nameof(LevelInformation.GetDisplayName))]
        private class AlwaysDisplayLevelNamePatch
        {
            static bool Prefix(ref bool doUnlockCheck)
            {
                // Clearing doUnlockCheck before the original method runs turns off its unlock
                // check on every call.
                doUnlockCheck = false;
                return true;
            }
        }

        [HarmonyPatch(typeof(CutsceneInformation), nameof(CutsceneInformation.GetDisplayName))]
        private class AlwaysDisplayCutsceneNamePatch
        {
            static bool Prefix(ref bool doUnlockCheck)
            {
                doUnlockCheck = false;
                return true;
            }
        }
    }

    [HarmonyPatch(typeof(WeaponPickup), nameof(WeaponPickup.SetHighlighted))]
    public static class WeaponHighlightPatch
    {
        static void Postfix(WeaponPickup __instance)
        {
            var renderers = __instance.highlightRenderers;
            if (renderers == null)
                return;

            var highlightType = HighlightManager.MaterialHighlight.HighlightType.Default;

            // An unlocked weapon gets the Hover highlight and a locked one gets Default; every
            // renderer is re-initialized on each SetHighlighted call.
            if (WeaponTracker.IsWeaponUnlocked(__instance.GetDisplayName()))
            {
                highlightType = HighlightManager.MaterialHighlight.HighlightType.Hover;
            }

            foreach (var hr in renderers)
            {
                hr.Initialize(highlightType);
                hr.RefreshHighlighted();
            }
        }
    }

    [HarmonyPatch(typeof(WeaponPickup), nameof(WeaponPickup.Use))]
    public static class DisableWeaponPickupPatch
    {
        static bool Prefix(WeaponPickup __instance)
        {
            // Returning false skips the original Use, so a weapon that WeaponTracker reports as
            // locked cannot be used; the display name is the lookup key.
            return WeaponTracker.IsWeaponUnlocked(__instance.GetDisplayName());
        }
    }

    [HarmonyPatch(typeof(Equipment.EquipmentPickup), nameof(Equipment.EquipmentPickup.Use))]
    public static class DisableEquipmentPickupPatch
    {
        static bool Prefix(Equipment.EquipmentPickup __instance)
        {
            // Equipment is looked up by its prompt description, not by a display name.
            return WeaponTracker.IsWeaponUnlocked(__instance.GetPromptDescription());
        }
    }

    [HarmonyPatch(typeof(Equipment.EquipmentPickup), nameof(Equipment.EquipmentPickup.Start))]
    public static class EquipmentHighlightPatch
    {
        static void Postfix(Equipment.EquipmentPickup __instance)
        {
            var renderers = __instance.highlightRenderers;
            if (renderers == null)
                return;

            var highlightType = HighlightManager.MaterialHighlight.HighlightType.Default;

            // Applied once at Start, so the highlight reflects unlock state when the pickup starts
            // and not any later change.
            if (WeaponTracker.IsWeaponUnlocked(__instance.GetPromptDescription()))
            {
                highlightType = HighlightManager.MaterialHighlight.HighlightType.Hover;
            }

            foreach (var hr in renderers)
            {
                hr.Initialize(highlightType);
                hr.RefreshHighlighted();
            }
        }
    }

    public static class AirStrikePatches
    {
        
        /// <summary>
        /// Shared flag: while it is true, EnableAirStrikePatch makes IsEnabled report true.
        /// </summary>
        private static bool isAirStrikeEnabled = false;

        public static void SetAirStrikeEnabled(bool enabled)
        {
            isAirStrikeEnabled = enabled;
        }

        public static bool IsAirStrikeEnabled => isAirStrikeEnabled;
        
        [HarmonyPatch(typeof(AirStrikeController), "IsEnabled")]
        public static class EnableAirStrikePatch
        {
            static void Postfix(ref bool __result)
            {
                // While the flag is off, the game's own result is kept.
                if (isAirStrikeEnabled)
                {
                    __result = true;
                }
            }
        }
        
        [HarmonyPatch(typeof(AirStrikeController), nameof(AirStrikeController.Spawn))]
        public static class DisableAirStrikePatch
        {
            static void Postfix()
            {
                // Each air strike spawn clears the flag, so the next IsEnabled check falls back to
                // the game's own result.
                SetAirStrikeEnabled(false);
            }
        }
    }
}
