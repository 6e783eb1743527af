/*
 * Tracks the health pickups of the current level so that collecting them can be sent as multiworld
 * checks, and recolors pickup highlights and minimap icons. When a level intro starts, the scene's
 * pickups are gathered into currentLevelPickups, whose order defines each pickup's index in
 * location names. Using a pickup then sends either a per-pickup check or, once enough tracked
 * pickups are collected, one grouped check, depending on the pickup_locations setting. Highlights
 * are cyan until a pickup is complete or used, then green.
 */
using System.Collections.Generic;
using Archipelago;
using Archipelago.MultiClient.Net;
using BepInEx;
using HarmonyLib;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IAmYourBeastArchipelago.Patches;

public class PickupPatches
{
    /// <summary>
    /// Static state shared by every patch below. It is rebuilt on each level intro and otherwise
    /// carries over from the previous level.
    /// </summary>
    public static List<PlayerHealthPickup> currentLevelPickups = new List<PlayerHealthPickup>();
    public static HashSet<PlayerHealthPickup> collectedPickups = new HashSet<PlayerHealthPickup>();

    public static ProgressTracker.LevelKey currentLevel;

    /// <summary>
    /// Positions in the gathered pickup array that are left untracked. Later pickups shift down:
    /// for Challenge 3 with eight pickups found, original pickups 0, 2 and 7 become indices 0, 1
    /// and 2.
    /// </summary>
    private static readonly Dictionary<ProgressTracker.LevelKey, int[]> ExcludedIndices =
        new Dictionary<ProgressTracker.LevelKey, int[]>
        {
            { new ProgressTracker.LevelKey("Main", 19), new[] { 8 } },
            { new ProgressTracker.LevelKey("Main", 22), new[] { 0 } },
            { new ProgressTracker.LevelKey("Main", 24), new[] { 0 } },
            { new ProgressTracker.LevelKey("Challenge", 3), new[] { 1, 3, 4, 5, 6 } },
            { new ProgressTracker.LevelKey("Challenge", 7), new[] { 4 } },
            { new ProgressTracker.LevelKey("Challenge", 9), new[] { 7 } },
            { new ProgressTracker.LevelKey("Challenge", 12), new[] { 4 } },
            { new ProgressTracker.LevelKey("PostLaunchPack1", 9), new[] { 1 } },
            { new ProgressTracker.LevelKey("WIP", 5), new[] { 1, 2, 5, 8 } }
        };

    /// <summary>
    /// Subtracted from the tracked count to get the grouped target, so these levels need fewer
    /// pickups than they track.
    /// </summary>
    private static readonly Dictionary<ProgressTracker.LevelKey, int> GroupedTolerance =
        new Dictionary<ProgressTracker.LevelKey, int>
        {
            { new ProgressTracker.LevelKey("Main", 21), 3 },
            { new ProgressTracker.LevelKey("PostLaunchPack1", 5), 8 }
        };

    private static int GetGroupedTarget()
    {
        var tolerance = GroupedTolerance.TryGetValue(currentLevel, out var t) ? t : 0;
        // Example: Main 21 with 20 tracked pickups gives a target of 17. The result never drops
        // below zero.
        return Mathf.Max(0, currentLevelPickups.Count - tolerance);
    }

    private static void RebuildPickups(string category, int id, PlayerHealthPickup[] pickups)
    {
        // Both collections are cleared before any pickup is added, so pickups from an earlier
        // level never count here.
        currentLevelPickups.Clear();
        collectedPickups.Clear();
        currentLevel = new ProgressTracker.LevelKey(category, id);

        if (ExcludedIndices.TryGetValue(currentLevel, out var excluded))
        {
            var excludedSet = new HashSet<int>(excluded);
            for (var i = 0; i < pickups.Length; i++)
            {
                if (excludedSet.Contains(i)) continue;
                currentLevelPickups.Add(pickups[i]);
            }
        }
        else
        {
            currentLevelPickups.AddRange(pickups);
        }

        Plugin.Log.LogInfo($"[Pickups] Level {category} #{id}: found {pickups.Length} pickups, " +
            $"{currentLevelPickups.Count} tracked" +
            (SlotData.PickupLocations == "grouped" ? $", grouped target = {GetGroupedTarget()}" : ""));
    }

    [HarmonyPatch(typeof(LevelController), nameof(LevelController.StartLevelIntro))]
    public class GetAllLevelPickupsPatch
    {
        private const string LimboScene = "##_CS_Limbo";
        private static readonly string[] LimboStageOrder = { "STAGE #1", "STAGE #2", "STAGE #3" };

        /// <summary>
        /// If the level information or its data cannot be found, this returns before rebuilding and
        /// leaves the previous level's pickups in place.
        /// </summary>
        private static void Postfix(LevelController __instance)
        {
            var information = __instance.GetInformationSetter()?.GetInformation();
            if (information == null)
            {
                return;
            }

            var info = GameManager.instance.progressManager.GetLevelData(information);
            if (info == null)
            {
                return;
            }

            var category = info.GetCategory();
            var id = info.GetID();

            var activeScene = SceneManager.GetActiveScene().name;
            // The limbo scene is gathered stage by stage in a fixed order, including inactive
            // pickups. Every other scene uses FindObjectsOfType, which returns only active
            // objects.
            PlayerHealthPickup[] pickups = activeScene == LimboScene
                ? HarvestLimboStages()
                : UnityEngine.Object.FindObjectsOfType<PlayerHealthPickup>();

            RebuildPickups(category, id, pickups);
        }

        private static PlayerHealthPickup[] HarvestLimboStages()
        {
            var result = new List<PlayerHealthPickup>();
            foreach (var stageName in LimboStageOrder)
            {
                var stageRoot = FindStageRoot(stageName);
                if (stageRoot == null) continue;

                var pickupsRoot = FindChildByPath(stageRoot.transform, "[GAMEPLAY]", "---(Pickups)---");
                if (pickupsRoot == null) continue;

                result.AddRange(pickupsRoot.GetComponentsInChildren<PlayerHealthPickup>(includeInactive: true));
            }

            return result.ToArray();
        }

        private static GameObject FindStageRoot(string stageName)
        {
            // FindObjectsOfTypeAll also returns inactive objects and assets. Keeping only root
            // transforms in a valid scene limits the search to objects in a loaded scene, and the
            // first name match wins.
            var candidates = Resources.FindObjectsOfTypeAll<Transform>();
            foreach (var t in candidates)
            {
                if (t.parent != null) continue;
                if (t.name != stageName) continue;
                if (!t.gameObject.scene.IsValid()) continue;
                return t.gameObject;
            }

            return null;
        }

        private static Transform FindChildByPath(Transform root, params string[] path)
        {
            var t = root;
            foreach (var name in path)
            {
                // Walks one named child per path segment and returns null at the first missing
                // segment.
                t = t.Find(name);
                if (t == null) return null;
            }

            return t;
        }
    }

    [HarmonyPatch(typeof(PlayerHealthPickup))]
    [HarmonyPatch("Use")]
    public class PickupUsePatch
    {
        private static void Postfix(PlayerHealthPickup __instance)
        {
            if (SlotData.PickupLocations == "individual")
            {
                // A pickup that is not tracked gives index -1, which is passed on unchanged.
                var pickupIndex = currentLevelPickups.IndexOf(__instance);
                ProgressTracker.SendIndividualPickupCheck(pickupIndex, currentLevel);
            }

            if (SlotData.PickupLocations == "grouped")
            {
                // Only tracked pickups count toward the grouped target.
                if (currentLevelPickups.Contains(__instance)) collectedPickups.Add(__instance);
                // The HashSet ignores repeat uses of one pickup. Once the count reaches the
                // target, the grouped check is sent on this use and on every later one. With a
                // target of 0, it is sent on the first use.
                if (collectedPickups.Count >= GetGroupedTarget())
                {
                    ProgressTracker.SendGroupedPickupCheck(currentLevel);
                }
            }

            // The used pickup turns green right away, whatever the check mode.
            var highlights = __instance.highlights;
            if (highlights == null) return;
            
            var highlightType = HighlightManager.MaterialHighlight.HighlightType.Green;
            foreach (var highlightRenderer in highlights)
            {
                highlightRenderer.Initialize(highlightType);
                highlightRenderer.RefreshHighlighted();
            }
        }
    }

    [HarmonyPatch(typeof(PlayerHealthPickup))]
    [HarmonyPatch("Start")]
    public class PickupHighlightPatch
    {
        private static void Postfix(PlayerHealthPickup __instance)
        {  
            var highlights = __instance.highlights;
            if (highlights == null) return;

            var highlightType = HighlightManager.MaterialHighlight.HighlightType.Cyan;
            // Completion is looked up by index into currentLevelPickups, with -1 for an untracked
            // pickup. Pickups that are not complete stay cyan.
            var pickupIndex = currentLevelPickups.IndexOf(__instance);
            
            if (ProgressTracker.IsPickupComplete(pickupIndex, currentLevel))
            {
                highlightType = HighlightManager.MaterialHighlight.HighlightType.Green;
            }
            
            foreach (var highlightRenderer in highlights)
            {
                highlightRenderer.Initialize(highlightType);
                highlightRenderer.RefreshHighlighted();
            }
        }
    }

    /// <summary>
    /// Swaps the minimap icon prefab of each health pickup before its Start runs, unless the
    /// minimap type is "default".
    /// </summary>
    [HarmonyPatch(typeof(PlayerHealthPickup), "Start")]
    private static class ArmorGPSIconPatch
    {
        private static GameObject healthIconTemplate;
        private static GameObject armorIconInstance;
        private static GameObject healthIconInstance;

        private static GameObject FindHealthIconTemplate()
        {
            // The template is cached after the first successful search. The private gpsIconPrefab
            // field is read by reflection from the first pickup that has one.
            if (healthIconTemplate != null) return healthIconTemplate;
            var all = Resources.FindObjectsOfTypeAll<PlayerHealthPickup>();
            foreach (var pickup in all)
            {
                var icon = Traverse.Create(pickup).Field("gpsIconPrefab").GetValue<GameObject>();
                if (icon != null) { healthIconTemplate = icon; break; }
            }
            if (healthIconTemplate == null)
                Plugin.Log.LogWarning("Could not find a health icon template on any PlayerHealthPickup!");
            return healthIconTemplate;
        }

        private static GameObject GetIconFor(PlayerHealthManager.HealthType type)
        {
            var template = FindHealthIconTemplate();
            if (template == null) return null;

            if (type == PlayerHealthManager.HealthType.Armor)
            {
                // One clone per health type is created lazily and shared by all pickups of that
                // type. It is recolored only when the minimap type is "armor_color"; otherwise it
                // stays a plain copy of the template.
                if (armorIconInstance == null)
                {
                    armorIconInstance = UnityEngine.Object.Instantiate(template);
                    armorIconInstance.name = "UI - Health Icon(Armor Template)";

                    if (SlotData.MinimapType == "armor_color")
                    {
                        var image = armorIconInstance.GetComponent<UnityEngine.UI.RawImage>();
                        if (image != null)
                        {
                            image.color = new UnityEngine.Color(0.0353f, 0.302f, 0.6039f);
                        }
                    }
                }
                return armorIconInstance;
            }

            if (type == PlayerHealthManager.HealthType.Health)
            {
                if (healthIconInstance == null)
                {
                    healthIconInstance = UnityEngine.Object.Instantiate(template);
                    healthIconInstance.name = "UI - Health Icon(Health Template)";

                    if (SlotData.MinimapType == "armor_color")
                    {
                        var image = healthIconInstance.GetComponent<UnityEngine.UI.RawImage>();
                        if (image != null)
                        {
                            image.color = new UnityEngine.Color(0.1647f, 0.6353f, 0.2824f);
                        }
                    }
                }
                return healthIconInstance;
            }

            // Any other health type keeps the shared template itself.
            return template;
        }

        static void Prefix(PlayerHealthPickup __instance)
        {
            Plugin.Log.LogInfo($"Minimap type is set to: {SlotData.MinimapType}");
            if (SlotData.MinimapType == "default")
                return; // don't change anything
            var icon = GetIconFor(__instance.healthType);
            // If no template is found, the pickup keeps its own prefab.
            if (icon != null)
            {
                __instance.gpsIconPrefab = icon;
            }
        }
    }
}
