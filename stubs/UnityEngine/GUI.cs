// Stand-in for the engine's immediate-mode GUI (UnityEngine.GUI, GUILayout): draws nothing on screen;
// records what each frame drew, and takes the host's typing and clicks for the next frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class GUI
    {
        public delegate void WindowFunction(int id);
        public static Color color { get; set; } = Color.white;

        static List<string> drawing = new List<string>();
        static string lastLabel;
        static readonly Dictionary<string, string> typed = new Dictionary<string, string>();
        static readonly HashSet<string> clicked = new HashSet<string>();

        /// <summary>Stand-in only: the lines the last frame drew.</summary>
        public static IReadOnlyList<string> LastFrame { get; private set; } = new List<string>();

        /// <summary>Stand-in only: text typed into the field drawn under this label, taken next frame.</summary>
        public static void Type(string label, string text) => typed[label] = text;

        /// <summary>Stand-in only: a click on the button with this text, taken next frame.</summary>
        public static void Click(string button) => clicked.Add(button);

        internal static void BeginFrame() { drawing = new List<string>(); lastLabel = null; }

        internal static void EndFrame()
        {
            LastFrame = drawing;
            typed.Clear();
            clicked.Clear();
        }

        internal static void Draw(string line) => drawing.Add(color == Color.white ? line : $"{line} ({color})");

        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            Draw($"== {text} ==");
            func(id);
            return clientRect;
        }

        public static void DragWindow(Rect position) { }

        internal static string Field(string value)
        {
            if (lastLabel != null && typed.TryGetValue(lastLabel, out var t)) value = t;
            Draw($"  [{value}]");
            return value;
        }

        internal static bool Button(string text)
        {
            Draw($"<{text}>");
            return clicked.Remove(text);
        }

        internal static void Label(string text)
        {
            lastLabel = text;
            Draw(text);
        }
    }

    public static class GUILayout
    {
        public static void Space(float pixels) { }
        public static void Label(string text) => GUI.Label(text);
        public static string TextField(string text) => GUI.Field(text);
        public static bool Button(string text) => GUI.Button(text);
    }
}
