/*
 * Turns the game's per-level save progress into Archipelago location checks and decides when the
 * goal is met. AllLevels is rebuilt from every loaded LevelCollection through the progress
 * manager. levelStates records what has already been sent for each level, so each check goes out
 * once. PopulateProgress runs on connection: it seeds each state from the server's checked
 * locations, then sends anything the save shows as done but the server lacks. Every send except
 * the snowman and pickup checks is followed by CheckCompletion, which compares level, S-rank and
 * bonus-objective totals against the SlotData thresholds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IAmYourBeastArchipelago.Archipelago;
using Progress;
using UnityEngine;

namespace IAmYourBeastArchipelago.Core
{
    public static class ProgressTracker
    {
        //unlocked levels
        public static HashSet<LevelKey> unlockedLevels = new HashSet<LevelKey>();
        //For resolving what Locations to send checks for.
        public static Dictionary<LevelKey, LevelState> levelStates = new Dictionary<LevelKey, LevelState>();
        /// <summary>
        /// Set through SetAllLocationsChecked. It must be assigned before PopulateProgress when
        /// pickups are "individual" or "grouped", because CollectedPickupsForState enumerates it.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyCollection<long> AllCheckedLocations;

        public static Dictionary<LevelKey, LevelData> AllLevels = new Dictionary<LevelKey, LevelData>();

        /// <summary>
        /// As a record struct it compares by value, so two keys built from the same category and id
        /// match in the HashSet and Dictionary lookups and in the == test in
        /// CollectedPickupsForState.
        /// </summary>
        public record struct LevelKey(string category, int id);

        public class LevelState
        {
            public bool sentLevelCheck = false;
            public bool sentMaxGradeCheck = false;
            public bool sentSnowmanCheck = false;

            /// <summary>
            /// -1 means no bonus objective has been sent yet; otherwise this is the highest index
            /// sent.
            /// </summary>
            public int sentBonusObjectivesUpTo = -1;

            public bool completedAllPickups = false;
            public HashSet<int> sentPickups = new HashSet<int>();
        }

        /// <summary>
        /// Creates a default state the first time a key is seen, so the sender methods work for
        /// levels that InitializeLevelStates has not seen.
        /// </summary>
        static LevelState GetOrCreateState(LevelKey key)
        {
            if (!levelStates.TryGetValue(key, out var state))
            {
                state = new LevelState();
                levelStates[key] = state;
            }
            return state;
        }

        public static int UnlockedCount => unlockedLevels.Count;

        /// <summary>
        /// Main level 27 counts as completed once it has been attempted; every other level needs
        /// GetLevelCompleted.
        /// </summary>
        static bool IsCompleted(LevelKey key, LevelData level)
        {
            if (key.category == "Main" && key.id == 27)
            {
                return level.GetLevelAttempted();
            }
            return level.GetLevelCompleted();
        }


        public static int CompletedCount => AllLevels.Count(kv => IsCompleted(kv.Key, kv.Value));

        public static int CompletedSRankCount => AllLevels.Count(kv => HasSRank(kv.Value));

        public static int CompletedBonusObjectives => AllLevels.Sum(kv => BonusCompletedCount(kv.Value));

        /// <summary>
        /// The current index counts as that many completed objectives: an index of 3 means
        /// objectives 0 to 2 are done. -1 means none.
        /// </summary>
        static int BonusCompletedCount(LevelData level)
        {
            int current = level.GetCurrentBonusObjectiveIndex();
            if (current == -1) return 0;
            return current;
        }

        public static void UnlockLevel(string name)
        {
            // Adding a key that is already unlocked has no effect.
            var (category, id) = ItemTranslator.ParseApNameToLevelKey(name);
            var key = new LevelKey(category, id);
            unlockedLevels.Add(key);
        }

        public static bool IsUnlocked(LevelKey key) => unlockedLevels.Contains(key);

        public static void SendLevelCheck (LevelData level)
        {
            if (level == null) return;
            var key = new LevelKey(level.GetCategory(), level.GetID());
            LevelState state = GetOrCreateState(key);
            // The flag is set before sending, so a later call for the same level returns here.
            if (state.sentLevelCheck) return;
            state.sentLevelCheck = true;

            ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToAp(key));
            // CheckCompletion refills AllLevels, so the goal test reads fresh save data.
            if (CheckCompletion())
            {
                ArchipelagoManager.SendGoalCompletion();
            }
        }

        public static void SendMaxGradeCheck(LevelData level)
        {
            if (level == null) return;
            var key = new LevelKey(level.GetCategory(), level.GetID());
            LevelState state = GetOrCreateState(key);
            if (state.sentMaxGradeCheck) return;
            state.sentMaxGradeCheck = true;
            ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToMaxGrade(key));
            if (CheckCompletion())
            {
                ArchipelagoManager.SendGoalCompletion();
            }
        }

        //from StatsPanel.SetSnowmanImage
        public static void SendSnowmanCheck(LevelData level)
        {
            if (level == null) return;
            var key = new LevelKey(level.GetCategory(), level.GetID());
            LevelState state = GetOrCreateState(key);
            if (state.sentSnowmanCheck) return;
            state.sentSnowmanCheck = true;
            // No goal check here: snowmen are not part of the CheckCompletion totals.
            ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToSnowman(key));
        }

        public static void SendBonusObjectiveCheck(LevelData level, int completedIndex)
        {
            if (level == null || completedIndex < 0) return;
            var key = new LevelKey(level.GetCategory(), level.GetID());
            LevelState state = GetOrCreateState(key);
            // Sends only the indices above the last one sent. With sentBonusObjectivesUpTo at 1
            // and completedIndex 3, indices 2 and 3 are sent.
            for (int i = state.sentBonusObjectivesUpTo + 1; i <= completedIndex; i++)
            {
                ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToBonusObjective(key, i));
            }
            state.sentBonusObjectivesUpTo = completedIndex;
            if (CheckCompletion())
            {
                ArchipelagoManager.SendGoalCompletion();
            }
        }

        //check victory/completion conditions
        public static bool CheckCompletion()
        {
            //We were getting into a cycle where the story CompleteLevel+SaveGame events would cause a bunch of checks
            //to be false and call CheckCompletion() with false positives,
            //which ended up closing the connection?
            FillAllLevels();
            // All three thresholds must be met at the same time.
            if (CompletedCount >= SlotData.RequiredLevels
                && CompletedSRankCount >= SlotData.RequiredSRanks
                && CompletedBonusObjectives >= SlotData.RequiredBonusObjectives)
            {
                return true;
            }
            return false;
        }

        public static bool HasSRank (LevelData level)
        {
            int grade = level.GetCurrentGrade();
            // A grade of 4 or higher counts as an S rank.
            return grade >= 4;
        }

        public static void PopulateProgress()
        {
            //On Connection 
            //Fill AllLevels
            FillAllLevels();
            //Initialize LevelStates
            InitializeLevelStates();
        }

        static void InitializeLevelStates()
        {
            levelStates.Clear();
            // ToList takes a copy because the Sync methods can reach CheckCompletion, which clears
            // and refills AllLevels. Changing the dictionary while enumerating it directly would
            // throw.
            foreach (var kv in AllLevels.ToList())
            {
                var key = kv.Key;
                var level = kv.Value;
                // levelStates was just cleared, so this always makes a fresh state.
                LevelState state = GetOrCreateState(key);

                //Get Pickups
                CollectedPickupsForState(state, key);
                //Level Checks
                SyncLevelCheck(level, key, state);
                SyncMaxGradeCheck(level, key, state);
                SyncSnowmanCheck(level, key, state);
                SyncBonusObjectives(level, key, state);
            }
        }
        
        /// <summary>
        /// The flag mirrors the server. A level the save shows completed but the server has not
        /// recorded is sent now; SendLevelCheck sees the flag is false and goes ahead.
        /// </summary>
        static void SyncLevelCheck(LevelData level, LevelKey key, LevelState state)
        {
            bool alreadyChecked = ArchipelagoManager.IsLocationChecked(ItemTranslator.ParseLevelKeyToAp(key));
            state.sentLevelCheck = alreadyChecked;
            if (!alreadyChecked && level.GetLevelCompleted())
            {
                SendLevelCheck(level);
            }
        }

        static void SyncMaxGradeCheck(LevelData level, LevelKey key, LevelState state)
        {
            bool alreadyChecked = ArchipelagoManager.IsLocationChecked(ItemTranslator.ParseLevelKeyToMaxGrade(key));
            state.sentMaxGradeCheck = alreadyChecked;
            if (!alreadyChecked && HasSRank(level))
            {
                SendMaxGradeCheck(level);
            }
        }

        static void SyncSnowmanCheck(LevelData level, LevelKey key, LevelState state)
        {
            bool alreadyChecked = ArchipelagoManager.IsLocationChecked(ItemTranslator.ParseLevelKeyToSnowman(key));
            state.sentSnowmanCheck = alreadyChecked;
            if (!alreadyChecked && level.GetSnowmanDestroyed())
            {
                SendSnowmanCheck(level);
            }
        }

        static void SyncBonusObjectives(LevelData level, LevelKey key, LevelState state)
        {
            int highestCompleted = level.GetCurrentBonusObjectiveIndex();
            // An index of 0 or -1 leaves nothing finished, because the current objective is still
            // in progress.
            if (highestCompleted <= 0)
            {
                state.sentBonusObjectivesUpTo = -1;
                return;
            }
            int upTo = highestCompleted - 1;  //Last collected objective is always in progress
            // With an index of 3, objectives 0, 1 and 2 are checked, and only those missing on the
            // server are sent.
            for (int i = 0; i <= upTo; i++)
            {
                string ap = ItemTranslator.ParseLevelKeyToBonusObjective(key, i);
                if (!ArchipelagoManager.IsLocationChecked(ap))
                {
                    ArchipelagoManager.SendCheck(ap);
                }
            }
            state.sentBonusObjectivesUpTo = upTo;

            if (CheckCompletion())
            {
                ArchipelagoManager.SendGoalCompletion();
            }
        }

        //Get All LevelDatas
        public static void FillAllLevels()
        {
            var pm = GameManager.instance?.progressManager;
            // Without a progress manager, AllLevels keeps its previous contents because the early
            // return comes before Clear.
            if (pm == null) return;

            AllLevels.Clear();

            // FindObjectsOfTypeAll also returns inactive and unloaded-scene assets, so collections
            // outside the current scene are included.
            var levelCollections = Resources.FindObjectsOfTypeAll<LevelCollection>();
            foreach (var lc in levelCollections)
            {
                if (lc.GetDisplayName() == "DLC_2") //broken from scope
                {
                    continue;
                }

                var allLevelInfos = lc.GetAllLevels();
                foreach (var li in allLevelInfos)
                {
                    var ld = pm.GetLevelData(li);
                    if (ld == null)
                    {
                        continue;
                    }

                    var key = new LevelKey(ld.GetCategory(), ld.GetID());
                    // If two collections produce the same key, the later one overwrites the
                    // earlier.
                    AllLevels[key] = ld;
                }
            }
        }
        
        public static void SendIndividualPickupCheck(int index, LevelKey key)
        {
            LevelState state = GetOrCreateState(key);
            // HashSet.Add returns false for an index already present, so each pickup is sent once.
            if (state.sentPickups.Add(index))
            {
                ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToIndividualPickup(key, index));
            }
            else
            {
                Plugin.Log.LogInfo("Pickup already sent.");
            }
        }

        public static void SendGroupedPickupCheck(LevelKey key)
        {
            LevelState state = GetOrCreateState(key);
            if (state.completedAllPickups)
            {
                Plugin.Log.LogInfo("Pickup already sent.");
                return;
            }
            else
            {
                state.completedAllPickups = true;
                ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToGroupedPickup(key));
            }
        }

        /// <summary>
        /// In "individual" mode the specific index must have been sent; in "grouped" mode only the
        /// whole-level flag matters; any other setting reports complete.
        /// </summary>
        public static bool IsPickupComplete(int index, LevelKey key)
        {
            LevelState state = GetOrCreateState(key);
            //Called at the end of Pickup.CollectEco
            //and True for Grouped only when the last one is collected.
            if (SlotData.PickupLocations == "individual")
            {
                return state.sentPickups.Contains(index);
            }
            else if (SlotData.PickupLocations == "grouped")
            {
                return state.completedAllPickups;
            }
            //Remaining option is None
            return true;
        }

        public static void SetAllLocationsChecked(System.Collections.ObjectModel.ReadOnlyCollection<long> allLocations)
        {
            AllCheckedLocations = allLocations;
        }

        public static void CollectedPickupsForState(LevelState state, LevelKey key)
        {
            // In "individual" mode the set is replaced by the pickup indices the server holds for
            // this level. Locations that parse to index -1 are skipped.
            if (SlotData.PickupLocations == "individual")
            {
                var indexList = new HashSet<int>();
                foreach (var aploc in AllCheckedLocations)
                {
                    var locationKey = ItemTranslator.ParseApIdToLevelKey(aploc);
                    if (key == locationKey)
                    {
                        int index = ItemTranslator.ParseApToPickupIndex(aploc);
                        if (index == -1) continue;
                        indexList.Add(index);
                    }
                }
                state.sentPickups = indexList;
            }
            else if (SlotData.PickupLocations == "grouped")
            {
                // In "grouped" mode this only ever sets the flag to true; it never clears it.
                foreach (var aploc in AllCheckedLocations)
                {
                    var locationKey = ItemTranslator.ParseApIdToLevelKey(aploc);
                    if (key == locationKey)
                    {
                        if (ItemTranslator.ParseApToPickupComplete(aploc))
                            state.completedAllPickups = true;
                    }
                }
            }
            //Otherwise nothing should be checked.
        }

    }
}
