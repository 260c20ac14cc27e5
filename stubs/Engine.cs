// Stand-in of the Unity engine, not the engine: objects, components and a plain frame loop with no
// rendering, holding only what the game's scripts and the console host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in the engine, a destroyed object equals null and is false in an `if`.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Only GameObjects can be destroyed in this stub. Passing a component throws
        /// InvalidCastException here, where Unity removes just that component.
        /// </summary>
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);
        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keep = true;
        public static T FindObjectOfType<T>() where T : Object => Engine.Components<T>().FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();

        /// <summary>Clones the prefab with its components and their field values.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer, activeSelf = false };
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            clone.transform.localScale = original.transform.localScale;
            // Copies only the object's own components. Unlike Unity, children are not cloned, and
            // references to the original's components are not redirected to the clone's.
            foreach (var c in original.components.Where(c => !(c is Transform)))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType());
                for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, f.GetValue(c));
                clone.Add(copy);
            }
            clone.SetActive(original.activeSelf);
            return clone;
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }
        internal List<Component> components = new List<Component>();
        internal bool keep, asset;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Add(new Transform());
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool Live => !asset && !destroyed && activeInHierarchy;

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && Live) Engine.Wake(b);
            return c;
        }

        public void SetActive(bool value)
        {
            bool was = Live;
            activeSelf = value;
            if (was != Live) Engine.Toggle(this, value);
        }

        /// <summary>Calls the method of that name, with its one argument, on this object's scripts.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var b in components.OfType<MonoBehaviour>().ToList()) Engine.Call(b, methodName, value);
        }

        /// <summary>SendMessage to this object and every active object below it.</summary>
        public void BroadcastMessage(string methodName, object value)
        {
            if (!Live) return;
            SendMessage(methodName, value);
            foreach (var child in transform.children.ToList()) child.gameObject.BroadcastMessage(methodName, value);
        }

        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// An undefined tag gives an empty array here, where Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.objects.Where(o => o.Live && o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;
        internal List<(IEnumerator routine, double until, int frame)> routines = new List<(IEnumerator, double, int)>();

        /// <summary>Runs the routine at once up to its first yield.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);
        public static void print(object message) => Console.WriteLine(message);
    }

    public class Transform : Component
    {
        public Vector3 localPosition, localScale = new Vector3(1f, 1f, 1f);
        public Quaternion localRotation = Quaternion.identity;
        internal List<Transform> children = new List<Transform>();
        Transform _parent;

        /// <summary>Setting it keeps the local position, not the world one.</summary>
        public Transform parent
        {
            get => _parent;
            set { _parent?.children.Remove(this); _parent = value; value?.children.Add(this); }
        }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public void LookAt(Vector3 worldPosition) => rotation = Quaternion.LookRotation(worldPosition - position);
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
    }

    /// <summary>The frame loop that the engine runs and the host drives, one call of Frame a frame.</summary>
    public static class Engine
    {
        public static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> doomed = new List<GameObject>();
        internal static string pendingScene;
        static int frame;
        static double time;

        /// <summary>An object kept out of the scene, as a prefab asset is.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name) { asset = true };
            objects.Remove(go);
            return go;
        }

        public static void Reset()
        {
            objects.Clear();
            doomed.Clear();
            pendingScene = null;
            frame = 0;
            time = 0;
            PlayerPrefs.values.Clear();
            Input.held.Clear();
            Application.quitting = false;
        }

        internal static IEnumerable<T> Components<T>() => objects.Where(o => o.Live).SelectMany(o => o.components.OfType<T>()).ToList();

        public static void Frame()
        {
            frame++;
            time += Time.deltaTime;
            var live = Components<MonoBehaviour>();
            foreach (var b in live.Where(b => !b.started && b.gameObject.Live)) { b.started = true; Call(b, "Start"); }
            // Bodies step and FixedUpdate runs once per frame here, where Unity runs them on its
            // fixed timestep, possibly several times or not at all in a frame.
            foreach (var body in Components<Rigidbody>()) body.Step();
            Each(live, "FixedUpdate");
            Each(live, "Update");
            foreach (var b in live.Where(b => b.gameObject.Live))
            {
                // Anything yielded other than WaitForSeconds, WaitForEndOfFrame included, resumes
                // in the next frame's routine pass. Unity resumes WaitForEndOfFrame at the end of
                // the current frame.
                var due = b.routines.Where(r => r.frame < frame && r.until <= time + 1e-6).ToList();
                b.routines.RemoveAll(due.Contains);
                foreach (var r in due) if (b.gameObject.Live) Resume(b, r.routine);
            }
            GUI.labels.Clear();
            Each(live, "OnGUI");
            foreach (var go in doomed.ToList()) Kill(go);
            doomed.Clear();
            if (pendingScene == null) return;
            var scene = pendingScene;
            pendingScene = null;
            foreach (var go in objects.Where(o => o.transform.parent == null && !o.keep).ToList()) Kill(go);
            SceneManagement.SceneManager.scenes[scene]();
        }

        static void Each(IEnumerable<MonoBehaviour> live, string method)
        {
            foreach (var b in live) if (b.gameObject.Live) Call(b, method);
        }

        internal static void Resume(MonoBehaviour b, IEnumerator routine)
        {
            if (!routine.MoveNext()) return;
            double until = routine.Current is WaitForSeconds wait ? time + wait.seconds : 0;
            b.routines.Add((routine, until, frame));
        }

        internal static void Call(MonoBehaviour b, string method, object arg = null)
        {
            var m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            Call(b, "OnEnable");
        }

        /// <summary>OnEnable or OnDisable for the scripts of an object and its active children.</summary>
        internal static void Toggle(GameObject go, bool on)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (on) Wake(b);
                else { Call(b, "OnDisable"); b.routines.Clear(); }
            }
            foreach (var child in go.transform.children.ToList()) if (child.gameObject.activeSelf) Toggle(child.gameObject, on);
        }

        static void Kill(GameObject go)
        {
            if (go.destroyed) return;
            // Scripts receive OnDisable, but OnDestroy is never called, unlike in Unity.
            if (go.Live) Toggle(go, false);
            go.transform.parent = null;
            Mark(go);
        }

        static void Mark(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            objects.Remove(go);
            foreach (var child in go.transform.children) Mark(child.gameObject);
        }
    }

    public static class Time
    {
        /// <summary>
        /// A fixed frame time, where Unity measures the real one.
        /// </summary>
        public static float deltaTime = 1f / 60f;
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame { }

    /// <summary>Kept for the run, in memory.</summary>
    public static class PlayerPrefs
    {
        internal static Dictionary<string, int> values = new Dictionary<string, int>();
        public static int GetInt(string key) => values.TryGetValue(key, out int v) ? v : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static bool HasKey(string key) => values.ContainsKey(key);
    }

    public static class Application
    {
        public static bool quitting;
        /// <summary>
        /// Only sets the flag the host checks, where Unity ends the player.
        /// </summary>
        public static void Quit() => quitting = true;
    }

    public enum KeyCode { LeftShift }

    public static class Input
    {
        public static HashSet<KeyCode> held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
    }

    public static class Cursor
    {
        public static bool visible = true;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture : Object { }

    /// <summary>Keeps the labels drawn in the last frame's OnGUI.</summary>
    public static class GUI
    {
        public static List<(Rect position, Texture image)> labels = new List<(Rect, Texture)>();
        public static void Label(Rect position, Texture image) => labels.Add((position, image));
    }

    public static class Debug
    {
        /// <summary>
        /// Draws nothing, where Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }
}
