// Stand-in for the engine's object model (UnityEngine): objects, game objects, components, transforms
// and assets, kept in one locked registry so lookups see every live object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> registry = new List<Object>();
        internal bool destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public Object() { lock (registry) registry.Add(this); }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();

        internal static List<T> Live<T>() where T : class
        {
            lock (registry) return registry.Where(o => !o.destroyed).OfType<T>().ToList();
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Live<T>().Where(o => o is Component c ? c.gameObject.activeInHierarchy && SceneManager.IsRunning(c.gameObject.scene)
                : o is GameObject g && g.activeInHierarchy && SceneManager.IsRunning(g.scene)).ToArray();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            go?.SetScene(SceneManager.dontDestroyOnLoad);
        }

        /// <summary>
        /// Marks the target destroyed at once in this stub, unlike Unity, which defers destruction
        /// to the end of the frame; a component also leaves its object's list right away.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target is GameObject go)
            {
                go.transform.SetParent(null);
                go.DestroyTree();
            }
            else if (target is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
            else if (target != null) target.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = original as GameObject ?? ((Component)(Object)original).gameObject;
            var clone = go.Clone(parent);
            return original is GameObject ? (T)(Object)clone : (T)(Object)clone.components[go.components.IndexOf((Component)(Object)original)];
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public Scene scene { get; internal set; }
        public override string name { get; set; }

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = AddComponent<Transform>();
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Attach(new T());

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            // Awake runs on attach even when the object is inactive here, unlike Unity, which
            // waits until the object becomes active.
            Behaviour.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class
        {
            var result = new List<T>();
            Collect(this, result, includeInactive);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> result, bool includeInactive) where T : class
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, result, includeInactive);
        }

        internal void SetScene(Scene s)
        {
            scene = s;
            foreach (var child in transform.children) child.gameObject.SetScene(s);
        }

        internal void DestroyTree()
        {
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
        }

        // Deep copy: the components are copied field by field, the children cloned under the copy.
        internal GameObject Clone(Transform parent)
        {
            // The copy keeps the original name, unlike Unity, which appends (Clone) to it.
            var copy = new GameObject(name) { activeSelf = activeSelf, hideFlags = hideFlags };
            if (parent != null) copy.SetScene(parent.gameObject.scene);
            copy.transform.SetParent(parent);
            foreach (var c in components.Where(c => !(c is Transform)))
            {
                // A shallow copy: fields pointing at objects inside the original hierarchy still
                // point there, unlike Unity, which remaps them to the clones.
                var clone = (Component)c.Copy();
                if (clone is Behaviour b) b.started = false;
                lock (registry) registry.Add(clone);
                copy.Attach(clone);
            }
            foreach (var child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
        internal object Copy() => MemberwiseClone();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Matches direct children by exact name only, unlike Unity, which also follows paths
        /// separated by slashes.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, which reorders roots in the
            // scene.
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        internal bool started;

        // Calls a message method (Awake, Start, Update, OnGUI) by name, private ones included.
        internal static void Call(object target, string message)
        {
            for (var t = target.GetType(); t != null && t != typeof(Behaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(target, null); }
                catch (TargetInvocationException e) { Console.Error.WriteLine($"{t.Name}.{message}: {e.InnerException}"); }
                return;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Host.Start(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        // Every live object of the type: inactive ones and scene-less assets included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live<T>().ToArray();
    }
}
