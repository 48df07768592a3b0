// Stand-in for the Unity engine's object model: objects, game objects and their components, the
// scene's transforms and canvases, and the messages Unity sends to scripts (Awake, Update, OnGUI,
// OnDestroy). Only what the plug-in calls and what a host needs to build a scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        private static int _ids;
        internal static readonly List<Object> Live = new List<Object>();
        private readonly int _id = ++_ids;
        private bool _destroyed;

        public Object() { Live.Add(this); }

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;

        // Destroyed at once, not at the end of the frame.
        public static void Destroy(Object obj) { if (obj) obj.Destroyed(); }
        /// <summary>
        /// Does nothing here, unlike Unity, which keeps the object through scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        internal virtual void Destroyed() { _destroyed = true; Live.Remove(this); }

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) => (object)o != null && !o._destroyed;
        public static bool operator ==(Object a, Object b) => a ? (object)a == (object)b : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => _id;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            var own = components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform);
            transform = (Transform)AddComponent(own);
            foreach (var t in components) if (t != own) AddComponent(t);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        // Components added while inactive wake when the object becomes active, as in Unity.
        public void SetActive(bool value)
        {
            _active = value;
            foreach (var c in GetComponentsInChildren<MonoBehaviour>())
                if (!c.awoken) c.Awaken();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.Awaken();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive parents are searched too; Unity's GetComponentInParent skips inactive objects
        /// unless asked to include them.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }

        internal override void Destroyed()
        {
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            transform.parent = null;
            foreach (var c in components.ToArray()) Destroy(c);
            base.Destroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void Destroyed()
        {
            gameObject.components.Remove(this);
            base.Destroyed();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;

        /// <summary>
        /// The messages sent here are Awake, Update, OnGUI and OnDestroy; Start, OnEnable and
        /// OnDisable, which Unity sends, are not.
        /// </summary>
        internal void Awaken() { awoken = true; Send("Awake"); }

        internal override void Destroyed()
        {
            if (awoken) Send("OnDestroy");
            base.Destroyed();
        }

        // Unity reaches a script's messages by name, private ones and those of its base classes too.
        internal void Send(string message)
        {
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                // An exception from a message is rethrown to the caller, so one failing Update
                // stops the frame; Unity logs it and goes on.
                try { m.Invoke(this, null); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
                return;
            }
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform _parent;

        /// <summary>
        /// Each transform keeps its own position: moving a parent does not move its children, and
        /// there is no rotation or scale, unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 forward { get; set; } = new Vector3(0f, 0f, 1f);

        public Transform parent
        {
            get => _parent;
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
        }

        // True for the transform itself too, as in Unity.
        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent) if (t == parent) return true;
            return false;
        }

        /// <summary>
        /// Only direct children are matched by name; Unity's Find also follows paths such as a/b.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
    }

    public class RectTransform : Transform
    {
        // Where the rectangle lies, in world units, around the transform's position.
        public Rect rect { get; set; }

        public void GetWorldCorners(Vector3[] corners)
        {
            var p = position;
            corners[0] = new Vector3(p.x + rect.xMin, p.y + rect.yMin, p.z);
            corners[1] = new Vector3(p.x + rect.xMin, p.y + rect.yMax, p.z);
            corners[2] = new Vector3(p.x + rect.xMax, p.y + rect.yMax, p.z);
            corners[3] = new Vector3(p.x + rect.xMax, p.y + rect.yMin, p.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class Camera : Behaviour { }

    public static class RectTransformUtility
    {
        // Canvases here lie on the screen plane, in pixels, whatever their camera.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity] " + message);
    }

    // A bundle here is a text file of asset paths, one a line; Unity's format is not rebuilt.
    public class AssetBundle : Object
    {
        private readonly string[] _assets;

        private AssetBundle(string text) { _assets = text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries); }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AssetBundle LoadFromFile(string path) => System.IO.File.Exists(path) ? new AssetBundle(System.IO.File.ReadAllText(path)) : null;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AssetBundle LoadFromMemory(byte[] binary) => new AssetBundle(System.Text.Encoding.UTF8.GetString(binary));

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AssetBundle LoadFromStream(System.IO.Stream stream) => new AssetBundle(new System.IO.StreamReader(stream).ReadToEnd());

        // Unity hands asset paths back lower-cased.
        public string[] GetAllAssetNames() => _assets.Select(a => a.Trim().ToLowerInvariant()).ToArray();
    }
}
