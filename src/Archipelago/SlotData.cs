/*
 * Holds the slot data dictionary received at login and exposes typed settings read from it. Until
 * SetSlotData is called, each property returns a fixed default: one required level, all level
 * groups included, DeathLink off and minimap "default".
 */
using System;
using System.Collections.Generic;

namespace IAmYourBeastArchipelago.Archipelago;

public static class SlotData
{
    public static Dictionary<string, object> data;

    /// <summary>
    /// Once data is set, each property reads its key with the indexer, so every key read must be
    /// present. Values go through Convert, which accepts boxed numbers or numeric strings.
    /// </summary>
    public static int RequiredLevels => data != null ? Convert.ToInt32(data["required_levels"]) : 1;
    public static int RequiredSRanks => data != null ? Convert.ToInt32(data["required_s_ranks"]) : 0;
    public static int RequiredBonusObjectives => data != null ? Convert.ToInt32(data["required_bonus_objectives"]) : 0;
    
    public static bool IsStoryIncluded => data != null ? Convert.ToBoolean(data["is_story_included"]) : true;
    public static bool IsChallengeIncluded => data != null ? Convert.ToBoolean(data["is_challenge_included"]) : true;
    public static bool IsSupportGroupIncluded => data != null ? Convert.ToBoolean(data["is_support_group_included"]) : true;
    public static bool IsColdSweatIncluded => data != null ? Convert.ToBoolean(data["is_cold_sweat_included"]) : true;
    public static bool IsQuittingTimeIncluded => data != null ? Convert.ToBoolean(data["is_quitting_time_included"]) : true;
    
    public static bool IsKickUnlock => data != null ? Convert.ToBoolean(data["is_kick_unlock"]) : false;
    public static bool DeathLinkEnabled => data != null ? Convert.ToBoolean(data["death_link_enabled"]) : false;
    public static bool AreWeaponsUnlockable => data != null ? Convert.ToBoolean(data["are_weapons_unlockable"]) : false;
    /// <summary>
    /// Only "individual" and "grouped" are compared. Any other value sends no pickup checks.
    /// </summary>
    public static string PickupLocations => data != null ? Convert.ToString(data["pickup_locations"]) : "none";
    public static string MinimapType => data != null ? Convert.ToString(data["minimap_type"]) : "default";
    public static int DeathlinkAmnesty => data != null ? Convert.ToInt32(data["deathlink_amnesty"]) : 5;

    public static void SetSlotData(Dictionary<string, object> slotData)
    {
        // Replaces the whole dictionary. The properties cache nothing, so the next read reflects
        // the new data.
        data = slotData;
    }
}
