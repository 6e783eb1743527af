// Stand-in for the game's own types (Assembly-CSharp): the game manager, the save, the level assets and
// each level's progress. Plain behaviour, enough for the plug-in's jobs to show their results.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Progress;
using UnityEngine;

/// <summary>
/// Keeps each level's progress for a fixed set of level collections and stores it as text lines in
/// "save.sav" under Application.persistentDataPath. GameData builds the collections once, with any
/// cutscenes ahead of the levels, and ProgressManager makes one LevelData per level from them;
/// every LevelData setter rewrites the whole file through GameManager.instance.saveManager, so
/// GameManager.instance must be set before any setter or InitializeSaveFiles runs.
/// InitializeSaveFiles resets every entry to not completed or attempted, with grade and bonus index
/// at -1. If no file exists it writes one; otherwise it loads each line,
/// "category|id|completed|attempted|grade|snowman|bonus", into the entry with that category and id,
/// skipping lines that match none. A level counts as unlocked when it is the first level of its
/// collection, with cutscenes not counted, or when the level before it is completed.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    public Player player;
    public LevelController levelController;
    public ProgressManager progressManager = new ProgressManager();
    public SaveManager saveManager = new SaveManager();
    public DLCManager dlc_manager = new DLCManager();
    /// <summary>The level the next level scene is built for.</summary>
    public LevelInformation levelToLoad;
}

public class DLCManager
{
    /// <summary>Owned unless the setting IAYB_QUITTING_TIME_OWNED is 0.</summary>
    public bool quittingTimeOwned = Environment.GetEnvironmentVariable("IAYB_QUITTING_TIME_OWNED") != "0";
    public bool Is_QUITTING_TIME_DLC_Unlocked() => quittingTimeOwned;
}

public static class SaveSystem
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetSaveStateFilePath() => Path.Combine(Application.persistentDataPath, "save.sav");
}

public class SaveManager
{
    /// <summary>Loads level progress from the save path, or starts a new save there.</summary>
    public void InitializeSaveFiles()
    {
        var path = SaveSystem.GetSaveStateFilePath();
        var pm = GameManager.instance.progressManager;
        foreach (var data in pm.levels.Values) data.Reset();
        if (!File.Exists(path))
        {
            Save();
            return;
        }
        foreach (var line in File.ReadAllLines(path))
        {
            var f = line.Split('|');
            pm.levels.Values.FirstOrDefault(d => d.GetCategory() == f[0] && d.GetID().ToString() == f[1])?.Load(f);
        }
    }

    public void Save()
    {
        var path = SaveSystem.GetSaveStateFilePath();
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllLines(path, GameManager.instance.progressManager.levels.Values.Select(d => d.ToLine()));
    }
}

namespace Progress
{
    public class ProgressManager
    {
        internal readonly Dictionary<LevelInformation, LevelData> levels =
            GameData.Collections.SelectMany(c => c.GetAllLevels()).ToDictionary(l => l, l => new LevelData(l.category, l.id));
        readonly HashSet<CutsceneInformation> watched = new HashSet<CutsceneInformation>();

        public LevelData GetLevelData(LevelInformation info) => info != null && levels.TryGetValue(info, out var d) ? d : null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsCutsceneWatched(CutsceneInformation cutscene) => watched.Contains(cutscene);
    }

    public class LevelData
    {
        readonly string category;
        readonly int id;
        bool completed, attempted, snowman;
        int grade, bonusObjective;

        public LevelData(string category, int id) { this.category = category; this.id = id; Reset(); }

        public string GetCategory() => category;
        public int GetID() => id;
        public bool GetLevelCompleted() => completed;
        public bool GetLevelAttempted() => attempted;
        public int GetCurrentGrade() => grade;
        public bool GetSnowmanDestroyed() => snowman;
        /// <summary>-1 never played; entering a level raises it to 0; each finished objective raises it again.</summary>
        public int GetCurrentBonusObjectiveIndex() => bonusObjective;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLevelCompleted() { completed = true; Save(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSnowmanDestroyed() { snowman = true; Save(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncreaseCurrentBonusObjective() { bonusObjective++; Save(); }

        public void SetLevelAttempted() { attempted = true; Save(); }

        /// <summary>Keeps the best grade (0 = D … 4 = S).</summary>
        public void SetCurrentGrade(int newGrade) { grade = Math.Max(grade, newGrade); Save(); }

        static void Save() => GameManager.instance.saveManager.Save();

        internal void Reset() { completed = attempted = snowman = false; grade = -1; bonusObjective = -1; }

        internal string ToLine() => string.Join("|", category, id, completed, attempted, grade, snowman, bonusObjective);

        internal void Load(string[] f)
        {
            completed = bool.Parse(f[2]); attempted = bool.Parse(f[3]); grade = int.Parse(f[4]);
            snowman = bool.Parse(f[5]); bonusObjective = int.Parse(f[6]);
        }
    }
}

public class SceneInformation : ScriptableObject
{
    public string displayName;
    public string sceneName;

    /// <summary>The game's rule: a level is open when it is its collection's first or the one before is completed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsUnlocked()
    {
        var pm = GameManager.instance.progressManager;
        if (this is CutsceneInformation cutscene) return pm.IsCutsceneWatched(cutscene);
        var level = (LevelInformation)this;
        var levels = level.collection.GetAllLevels().ToList();
        var index = levels.IndexOf(level);
        return index == 0 || pm.GetLevelData(levels[index - 1]).GetLevelCompleted();
    }
}

public class LevelInformation : SceneInformation
{
    public string category;
    public int id;
    public LevelCollection collection;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDisplayName(bool doUnlockCheck) => doUnlockCheck && !IsUnlocked() ? "???" : displayName;
}

public class CutsceneInformation : SceneInformation
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetDisplayName(bool doUnlockCheck) =>
        doUnlockCheck && !GameManager.instance.progressManager.IsCutsceneWatched(this) ? "???" : displayName;
}

public class LevelCollection : ScriptableObject
{
    public string displayName;
    public bool requiresQuittingTimeDlc;
    public List<SceneInformation> scenes = new List<SceneInformation>();
    public string GetDisplayName() => displayName;
    public IEnumerable<LevelInformation> GetAllLevels() => scenes.OfType<LevelInformation>();
}

/// <summary>The game's assets, made once: the level collections and the minimap's health icon prefab.</summary>
public static class GameData
{
    public const string LimboScene = "##_CS_Limbo", CreditsScene = "#027_Special_EndCredits";

    public static readonly List<LevelCollection> Collections = new List<LevelCollection>
    {
        Collection("Story", "Main", new[] { 1, 2, 3, 19, 21, 22, 24, 27 }, "Prologue", "Interlude"),
        Collection("Challenge", "Challenge", new[] { 1, 3, 7, 9, 12 }),
        Collection("Support Group", "PostLaunchPack1", new[] { 1, 5, 9 }),
        Collection("Cold Sweat", "WIP", new[] { 1, 5 }),
        Collection("Quitting Time", "DLC_1", new[] { 1, 2 }),
        Collection("DLC_2", "DLC_2", new[] { 1 }),
    };

    /// <summary>Health pickups a level holds; 3 where not listed.</summary>
    static readonly Dictionary<string, int> PickupCounts = new Dictionary<string, int>
    {
        ["Main 2"] = 6, ["Main 19"] = 10, ["Main 21"] = 10, ["Main 22"] = 4, ["Main 24"] = 4,
        ["Challenge 3"] = 8, ["Challenge 7"] = 5, ["Challenge 9"] = 8, ["Challenge 12"] = 5,
        ["PostLaunchPack1 5"] = 10, ["PostLaunchPack1 9"] = 3, ["WIP 5"] = 9,
    };

    public static int PickupCount(LevelInformation l) => PickupCounts.TryGetValue($"{l.category} {l.id}", out var n) ? n : 3;

    /// <summary>A scene-less asset, as prefabs are.</summary>
    public static readonly GameObject HealthIconPrefab = MakeIcon();

    static GameObject MakeIcon()
    {
        var icon = new GameObject("UI - Health Icon");
        icon.AddComponent<UnityEngine.UI.RawImage>();
        return icon;
    }

    static LevelCollection Collection(string name, string category, int[] ids, params string[] cutscenes)
    {
        var c = ScriptableObject.CreateInstance<LevelCollection>();
        c.displayName = c.name = name;
        c.requiresQuittingTimeDlc = category == "DLC_1";
        foreach (var cutscene in cutscenes)
            c.scenes.Add(new CutsceneInformation { displayName = cutscene, name = cutscene });
        foreach (var id in ids)
        {
            var scene = category == "Main" && id == 3 ? LimboScene : category == "Main" && id == 27 ? CreditsScene : $"{category}_{id:00}";
            c.scenes.Add(new LevelInformation { category = category, id = id, collection = c, displayName = $"{name} {id}", name = $"{name} {id}", sceneName = scene });
        }
        return c;
    }
}

/// <summary>The game's own loading-screen tips.</summary>
public static class HintManager
{
    static readonly string[] Tips = { "Tip: kicks open doors.", "Tip: armor takes hits before your body does.", "Tip: keep moving." };
    static int tip = -1;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetCurrentHint() => Tips[tip = (tip + 1) % Tips.Length];
}
