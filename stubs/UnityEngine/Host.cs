// Stand-in for the engine's player loop (UnityEngine): simulated time, frames and coroutines, run by
// the host (the example or a test) one call a frame.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Fixed at 0.1 seconds in this stub, unlike Unity, where deltaTime is the measured length
        /// of the last frame.
        /// </summary>
        public static float deltaTime { get; internal set; } = Host.FrameTime;
    }

    public class YieldInstruction { }
    public class Coroutine : YieldInstruction { internal MonoBehaviour owner; internal IEnumerator routine; internal float resumeAt; }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Stand-in only: runs frames of simulated time.</summary>
    public static class Host
    {
        public const float FrameTime = 0.1f;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine, resumeAt = Time.time };
            lock (coroutines) coroutines.Add(c);
            return c;
        }

        /// <summary>One frame: Start on new behaviours, then Update and OnGUI, then the coroutines.</summary>
        public static void RunFrame()
        {
            Time.time += FrameTime;
            List<Behaviour> Running() => Object.Live<Behaviour>().Where(b => b.enabled && b.gameObject.activeInHierarchy && SceneManager.IsRunning(b.gameObject.scene)).ToList();
            foreach (var b in Running().Where(b => !b.started))
            {
                b.started = true;
                Behaviour.Call(b, "Start");
            }
            var running = Running().Where(b => b.started).ToList();
            foreach (var b in running) if (!b.destroyed) Behaviour.Call(b, "Update");
            GUI.BeginFrame();
            foreach (var b in running) if (!b.destroyed) Behaviour.Call(b, "OnGUI");
            GUI.EndFrame();
            List<Coroutine> due;
            lock (coroutines) due = coroutines.Where(c => c.resumeAt <= Time.time + 0.0001f).ToList();
            foreach (var c in due)
            {
                // A deactivated owner keeps its coroutines running here, and yielding a Coroutine
                // waits one frame instead of until it ends, unlike Unity.
                bool more = c.owner != null && c.routine.MoveNext();
                if (more) c.resumeAt = Time.time + (c.routine.Current is WaitForSeconds w ? w.seconds - 0.0001f : FrameTime);
                else lock (coroutines) coroutines.Remove(c);
            }
        }

        public static void RunSeconds(float seconds)
        {
            for (var end = Time.time + seconds - 0.0001f; Time.time < end;) RunFrame();
        }
    }
}
