// Stand-in for the engine's UI components (UnityEngine.UI): buttons with click listeners, images and text.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent
        {
            readonly List<Action> listeners = new List<Action>();
            public void AddListener(Action call) => listeners.Add(call);
            public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class RawImage : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
