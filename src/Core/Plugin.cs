/*
 * Sets up the plugin on load: it shares BepInEx's logger through Log, applies every Harmony patch
 * in the assembly, and hooks scene loads and the credits patch.
 */
using BepInEx;
using BepInEx.Logging;
using UnityEngine.SceneManagement;
using IAmYourBeastArchipelago.Helpers;
using IAmYourBeastArchipelago.Archipelago;
using Archipelago.MultiClient.Net.Models;
using UnityEngine;
using IAmYourBeastArchipelago.Patches;

namespace IAmYourBeastArchipelago.Core
{
    [BepInPlugin("com.solvavia.iayb.archipelago", "IAYB Archipelago", "0.1.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        private void Awake()
        {
            Log = base.Logger;
            
            // Hides the plugin's GameObject and keeps it out of scene saves.
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            new HarmonyLib.Harmony("ap.patch").PatchAll();
            SceneManager.sceneLoaded += UIHelpers.OnSceneLoaded;
            CreditsPatch.Hook();
        }
    }
}
