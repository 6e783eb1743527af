/*
 * Produces rotating progress hints: each call keeps only the hints whose condition holds right
 * now, steps one shared index through that filtered list, and builds the text for the chosen hint
 * alone.
 */
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IAmYourBeastArchipelago.Helpers
{
    public static class HintHelper
    {
        /// <summary>
        /// Starts at -1 so the first call lands on index 0.
        /// </summary>
        private static int hintIndex = -1;

        private static readonly List<(Func<bool> condition, Func<string> text)> hints = new()
        {
            (() => true,
                () => $"You currently have {ProgressTracker.UnlockedCount} levels unlocked"),

            (() => SlotData.RequiredLevels > 0,
                () => $"You have completed {ProgressTracker.CompletedCount} levels out of the required {SlotData.RequiredLevels}"),

            (() => SlotData.RequiredSRanks > 0,
                () => $"You have completed {ProgressTracker.CompletedSRankCount} S ranks out of the required {SlotData.RequiredSRanks}"),

            (() => SlotData.RequiredBonusObjectives > 0,
                () => $"You have completed {ProgressTracker.CompletedBonusObjectives} Bonus Objectives out of the required {SlotData.RequiredBonusObjectives}")
        };

        public static string GetCurrentHint()
        {
            var validHints = hints.Where(h => h.condition()).ToList();

            if (validHints.Count == 0)
                return "No hints available.";

            // The modulo uses the current valid count, so the index stays in range when the set
            // shrinks; e.g. with hintIndex 2 and two valid hints, (2 + 1) % 2 = 1.
            hintIndex = (hintIndex + 1) % validHints.Count;
            return validHints[hintIndex].text();
        }
    }
}
