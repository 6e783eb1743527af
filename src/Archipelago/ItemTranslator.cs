/*
 * Converts between the game's internal level categories and multiworld category names, and builds
 * or parses the location names used for checks. Names follow "{category} Level {id}", optionally
 * followed by " - " and a suffix: S Rank, Destroy Snowman, Bonus Objective N, Pickup N or Collect
 * Pickups. The parsers that take a location ID first resolve its name through ArchipelagoManager,
 * so they need a live session.
 */
using System;
using System.Collections.Generic;
using IAmYourBeastArchipelago.Core;

namespace IAmYourBeastArchipelago.Archipelago;

public static class ItemTranslator
{
    private static readonly Dictionary<string, string> CategoryMap = new Dictionary<string, string>
    {
        { "Story", "Main" },
        { "Challenge", "Challenge" },
        { "Support Group", "PostLaunchPack1" },
        { "Cold Sweat", "WIP" },
        { "Quitting Time", "DLC_1" }
    };

    /// <summary>
    /// Filled in the static constructor by inverting CategoryMap, which works because every game
    /// category in CategoryMap is distinct.
    /// </summary>
    private static readonly Dictionary<string, string> ReverseCategoryMap = new Dictionary<string, string>();

    static ItemTranslator()
    {
        foreach (var kvp in CategoryMap)
        {
            ReverseCategoryMap[kvp.Value] = kvp.Key;
        }
    }

    public static string ToArchipelagoCategory(string gameCategory)
    {
        // Unmapped names pass through unchanged: "DLC_1" becomes "Quitting Time", but "Other"
        // stays "Other".
        return ReverseCategoryMap.TryGetValue(gameCategory, out var apCategory) ? apCategory : gameCategory;
    }

    public static string ToGameCategory(string apCategory)
    {
        return CategoryMap.TryGetValue(apCategory, out var gameCategory) ? gameCategory : apCategory;
    }

    public static (string category, int id) ParseApNameToLevelKey(string levelName)
    {
        // Expected format: "{AP Category} Level {ID}"
        var parts = levelName.Split(new string[] { " Level " }, StringSplitOptions.None);
        // Example: "Support Group Level 4" splits into "Support Group" and "4", giving
        // ("PostLaunchPack1", 4). Any mismatch gives ("", -1).
        if (parts.Length != 2) return ("", -1);

        if (!int.TryParse(parts[1], out var id)) return ("", -1);
        if (!CategoryMap.TryGetValue(parts[0], out var category)) return ("", -1);

        return (category, id);
    }

    public static ProgressTracker.LevelKey ParseApIdToLevelKey(long apId)
    {
        var levelName = ArchipelagoManager.ArchipelagoIdToName(apId);

        // Only the part before " - " is parsed, so "Challenge Level 7 - S Rank" gives
        // ("Challenge", 7).
        var checkedParts = levelName.Split(new string[] { " - " }, StringSplitOptions.None);
        var levelParts = checkedParts[0].Split(new string[] { " Level " }, StringSplitOptions.None);
        if (!int.TryParse(levelParts[1], out var levelId)) return new ProgressTracker.LevelKey("", -1);
        if (!CategoryMap.TryGetValue(levelParts[0], out var category)) return new ProgressTracker.LevelKey("", -1);
        return new ProgressTracker.LevelKey(category, levelId);
    }

    // "X - Pickup N" -> N-1, or -1 if not a per-pickup location.
    public static int ParseApToPickupIndex(long apId)
    {
        var name = ArchipelagoManager.ArchipelagoIdToName(apId);
        var parts = name.Split(new[] { " - " }, StringSplitOptions.None);
        if (parts.Length < 2 || !parts[1].Contains("Pickup")) return -1;
        var tokens = parts[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        // Example: "Story Level 3 - Pickup 5" gives 4. "Collect Pickups" also contains "Pickup",
        // but its second token is not a number, so it gives -1.
        if (tokens.Length < 2 || !int.TryParse(tokens[1], out var num)) return -1;
        return num - 1;
    }

    // "X - Collect Pickups" -> true
    public static bool ParseApToPickupComplete(long apId)
    {
        var name = ArchipelagoManager.ArchipelagoIdToName(apId);
        var parts = name.Split(new[] { " - " }, StringSplitOptions.None);
        if (parts.Length < 2 || !parts[1].Contains("Collect Pickups")) return false;
        return true;
    }

    public static string ParseLevelKeyToAp(ProgressTracker.LevelKey key)
    {
        return $"{ToArchipelagoCategory(key.category)} Level {key.id}";
    }

    public static string ParseLevelKeyToMaxGrade(ProgressTracker.LevelKey key)
    {
        return $"{ParseLevelKeyToAp(key)} - S Rank";
    }
    
    public static string ParseLevelKeyToSnowman(ProgressTracker.LevelKey key)
    {
        return $"{ParseLevelKeyToAp(key)} - Destroy Snowman";
    }

    public static string ParseLevelKeyToBonusObjective(ProgressTracker.LevelKey key, int index)
    {
        // Indices are zero-based here and one-based in the name, so index 0 becomes "Bonus
        // Objective 1".
        return $"{ParseLevelKeyToAp(key)} - Bonus Objective {index + 1}";
    }

    public static string ParseLevelKeyToIndividualPickup(ProgressTracker.LevelKey key, int index)
    {
        return $"{ParseLevelKeyToAp(key)} - Pickup {index + 1}";
    }

    public static string ParseLevelKeyToGroupedPickup(ProgressTracker.LevelKey key)
    {
        return $"{ParseLevelKeyToAp(key)} - Collect Pickups";
    }
}
