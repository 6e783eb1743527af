/*
 * Shows an IMGUI connection window on the start screen. A scene-load handler creates one
 * persistent window object the first time the start screen loads, then shows or hides it on each
 * later scene change. The window collects host, slot and password and asks the Archipelago manager
 * to connect or disconnect. A successful connect then initializes save files, progress and traps
 * in that order. The status text and its error flag are static, so other code can post a message
 * through DisplayMessage and the window shows it on its next draw.
 */
using System;
using System.Linq;
using IAmYourBeastArchipelago.Archipelago;
using IAmYourBeastArchipelago.Core;
using IAmYourBeastArchipelago.Patches;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace IAmYourBeastArchipelago.Helpers
{
    public class UIHelpers : MonoBehaviour
    {
        private bool showWindow = true;
        private string host = "archipelago.gg:";
        private string slotName = "";
        private string password = "";
        private Rect windowRect = new Rect(20, 20, 270, 270);
        /// <summary>
        /// Static so DisplayMessage and the disconnect handler can set it without an instance; an
        /// empty string hides the status label.
        /// </summary>
        private static string statusMessage = "";
        private static bool isError = false;
        private static GameObject connectUIObject;

        public static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            Plugin.Log.LogWarning("UIHelpers.OnSceneLoaded called");
            if (scene.name == "Start Screen")
            {
                if (connectUIObject == null)
                {
                    connectUIObject = new GameObject("APConnectWindow");
                    connectUIObject.AddComponent<UIHelpers>();
                    UnityEngine.Object.DontDestroyOnLoad(connectUIObject);
                }
                connectUIObject.SetActive(true);
            }
            else
            {
                // The window is deactivated, not destroyed, so the typed host, slot and password
                // are still there on the next visit to the start screen.
                if (connectUIObject != null)
                    connectUIObject.SetActive(false);
            }
        }

        void Awake()
        {
            // The window is created once, so the handler is added once.
            ArchipelagoManager.OnUnexpectedDisconnect += reason => DisplayMessage("Lost connection to Archipelago: " + reason, true);
        }

        void OnGUI()
        {
            if (!showWindow) return;

            // The fixed id names this window to IMGUI, and assigning the returned rect back keeps
            // the dragged position from frame to frame.
            windowRect = GUI.Window(16720, windowRect, DrawWindow, "Archipelago Connect");
        }

        void DrawWindow(int id)
        {
            GUILayout.Space(8);

            GUILayout.Label("Host:Port");
            host = GUILayout.TextField(host);

            GUILayout.Label("Slot Name");
            slotName = GUILayout.TextField(slotName);

            GUILayout.Label("Password (optional)");
            password = GUILayout.TextField(password);

            GUILayout.Space(10);

            if (ArchipelagoManager.IsConnected)
            {
                if (GUILayout.Button("Disconnect"))
                {
                    AttemptDisconnect();
                }
            }
            else
            {
                if (GUILayout.Button("Connect"))
                {
                    AttemptConnect();
                }
            }

            if (!string.IsNullOrEmpty(statusMessage))
            {
                // Set color for message
                Color prev = GUI.color;
                GUI.color = isError ? Color.red : Color.green;
                GUILayout.Label(statusMessage);
                GUI.color = prev;
            }

            // Make the window draggable
            GUI.DragWindow(new Rect(0, 0, 10000, 20));
        }

        void AttemptConnect()
        {
            if (string.IsNullOrWhiteSpace(host) || string.IsNullOrWhiteSpace(slotName))
            {
                statusMessage = "Host and slot name are required.";
                isError = true;
                return;
            }

            try
            {
                ArchipelagoManager.Connect(host, slotName, password);
                // Success is read from IsConnected after Connect returns. Save files are set up
                // before progress and traps are rebuilt for the new session. A failed connect
                // leaves all three untouched.
                if (ArchipelagoManager.IsConnected)
                {
                    GameManager.instance.saveManager.InitializeSaveFiles();
                    ProgressTracker.PopulateProgress();
                    ArchipelagoTrapManager.ResetTraps();
                    statusMessage = "Successfully connected to Archipelago";
                    isError = false;
                }
                else
                {
                    statusMessage = "Could not connect to Archipelago";
                    isError = true;
                }
            }
            catch (Exception ex)
            {
                // An exception from any step in the try lands here, including one from save,
                // progress or trap setup after a successful connect.
                statusMessage = "Error: " + ex.Message;
                isError = true;
            }
        }

        void AttemptDisconnect()
        {
            ArchipelagoManager.Disconnect();
            statusMessage = "Disconnected from Archipelago";
            isError = true;
        }

        public static void DisplayMessage(string message, bool error)
        {
            statusMessage = message;
            isError = error;
        }
    }
}
