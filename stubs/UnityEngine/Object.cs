// Stand-in for the Unity engine (UnityEngine.dll): objects, game objects, components, transforms
// and the MonoBehaviour life cycle, run by Engine's frame loop. Not Unity's code; written from
// what the plugin and the host example call.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>
        /// Unlike Unity, which defers destruction until after the current frame's update loop, this
        /// stub destroys at once, so OnDisable and OnDestroy run inside the Destroy call and the
        /// object compares equal to null on the very next line.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            // Unity refuses to destroy a Transform and logs an error, but here a Transform falls
            // through to the last branch and is only flagged destroyed, which makes it compare
            // equal to null while its game object stays registered.
            if (obj is Component c && !(obj is Transform)) World.DestroyComponent(c);
            else if (obj is GameObject go) World.DestroyGameObject(go);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.sceneHandle = Scene.DontDestroyOnLoadHandle;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        // Like Unity, only objects on active game objects are found.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in World.Objects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.components)
                    if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        public override string ToString() { return name; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int sceneHandle = Scene.ActiveHandle;
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            World.Register(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public Scene scene { get { return new Scene(destroyed ? 0 : sceneHandle); } }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            // Unlike Unity, this sends OnEnable or OnDisable to every MonoBehaviour on this object
            // even when the behaviour is disabled, and it does not reach behaviours on child
            // objects whose activeInHierarchy changes with this one.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb) mb.Call(value ? "OnEnable" : "OnDisable");
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                // Unity delays Awake until an inactive game object is activated, while this stub
                // calls Awake at once even when the object is inactive.
                mb.Call("Awake");
                if (activeInHierarchy && mb.enabled) mb.Call("OnEnable");
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            return found.ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject != null ? gameObject.transform : null; } }
        public new string name { get { return gameObject != null ? gameObject.name : base.name; } set { if (gameObject != null) gameObject.name = value; else base.name = value; } }

        public Component GetComponent(Type type) { return gameObject != null ? gameObject.GetComponent(type) : null; }
        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component[] GetComponents(Type type) { return gameObject != null ? gameObject.GetComponents(type) : new Component[0]; }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            if (transform != null) transform.Collect(type, includeInactive, found);
            return found.ToArray();
        }
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform newParent)
        {
            if (parent != null) parent._children.Remove(this);
            parent = newParent;
            if (newParent != null) newParent._children.Add(this);
        }

        internal void Collect(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            foreach (Component c in gameObject.components)
                if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
            foreach (Transform child in _children.ToArray()) child.Collect(type, includeInactive, found);
        }

        internal IEnumerable<Transform> Children { get { return _children.ToArray(); } }
        internal void Detach() { SetParent(null); }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy) mb.Call(value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return _enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<string, MethodInfo> Messages = new Dictionary<string, MethodInfo>();
        internal bool started;

        // Calls a Unity message (Awake, Update, OnGUI, ...) declared on this class or a base
        // class, public or not. An exception is logged, as Unity does, and does not stop the loop.
        internal void Call(string message)
        {
            MethodInfo m = Find(GetType(), message);
            if (m == null) return;
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e)
            {
                Console.WriteLine("[Error  : Unity] " + GetType().Name + "." + message + ": " + e.InnerException);
            }
        }

        private static MethodInfo Find(Type type, string message)
        {
            string key = type.AssemblyQualifiedName + "/" + message;
            MethodInfo m;
            lock (Messages)
            {
                if (Messages.TryGetValue(key, out m)) return m;
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) break;
                }
                Messages[key] = m;
            }
            return m;
        }
    }

    /// <summary>Every live game object, in creation order.</summary>
    internal static class World
    {
        private static readonly List<GameObject> All = new List<GameObject>();

        internal static void Register(GameObject go) { All.Add(go); }
        internal static GameObject[] Objects() { return All.ToArray(); }

        internal static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy && mb.enabled) mb.Call("OnDisable");
                mb.Call("OnDestroy");
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        internal static void DestroyGameObject(GameObject go)
        {
            foreach (Transform child in go.transform.Children) DestroyGameObject(child.gameObject);
            foreach (Component c in go.components.ToArray())
                if (!(c is Transform)) DestroyComponent(c);
            go.transform.Detach();
            go.transform.destroyed = true;
            go.destroyed = true;
            All.Remove(go);
        }

        internal static void Clear()
        {
            foreach (GameObject go in All.ToArray())
                if (!go.destroyed && go.transform.parent == null) DestroyGameObject(go);
            All.Clear();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal const int ActiveHandle = 1;
        internal const int DontDestroyOnLoadHandle = 2;
        private readonly int _handle;

        internal Scene(int handle) { _handle = handle; }

        public bool IsValid() { return _handle != 0; }
    }
}
