/*
 * Treats loading the end-credits scene as completing Main level 27. It sends that level's check
 * once, stores a new state marking it sent, and reports goal completion if ProgressTracker says
 * the goal is met.
 */
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using UnityEngine.SceneManagement;

namespace IAmYourBeastArchipelago.Patches;

public static class CreditsPatch
{
    private static bool _hooked;

    public static void Hook()
    {
        // Prevents subscribing twice, which would run OnSceneLoaded twice per scene load.
        if (_hooked) return;
        _hooked = true;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name != "#027_Special_EndCredits") return;

        var gamelevel = new ProgressTracker.LevelKey("Main", 27);
        if (ProgressTracker.levelStates.TryGetValue(gamelevel, out var state) && state.sentLevelCheck) return;

        ArchipelagoManager.SendCheck(ItemTranslator.ParseLevelKeyToAp(gamelevel));
        ProgressTracker.levelStates[gamelevel] = new ProgressTracker.LevelState { sentLevelCheck = true };

        if (ProgressTracker.CheckCompletion())
            ArchipelagoManager.SendGoalCompletion();
    }
}
