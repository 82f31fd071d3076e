/*
 * Engine stand-in: the frame loop that the host drives, with time, input, cursor, camera, log,
 * resources and scenes. Each Frame advances Time, runs Start once before a behaviour's first
 * Update, runs Update on every active, enabled behaviour, steps coroutines and then carries out
 * the frame's Destroy calls. There is no renderer: ScreenListing describes what the active
 * canvases show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt = 1f / 60f)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Input.BeginFrame();
            // A coroutine started during this frame first resumes on the next one.
            Coroutine[] running = coroutines.ToArray();
            List<Behaviour> live = objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<Behaviour>()).Where(b => b.enabledSelf && b.awoken).ToList();
            // Only Start and Update are sent each frame, unlike Unity, which also calls
            // FixedUpdate and LateUpdate.
            foreach (Behaviour b in live)
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            foreach (Behaviour b in live)
                if (b != null && b.isActiveAndEnabled) Send(b, "Update");
            foreach (Coroutine c in running)
            {
                if (c.owner == null || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (Time.time >= c.resumeAt && !c.Step()) coroutines.Remove(c);
            }
            Input.EndFrame();
            FlushDestroy();
        }

        /// <summary>Runs frames of dt seconds until the given time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (int i = 0; i < Math.Round(seconds / dt); i++) Frame(dt);
        }

        /// <summary>Destroys every object, kept ones included, at once.</summary>
        public static void Clear()
        {
            foreach (GameObject go in objects.ToArray()) if (go.transform.parent is null) Destroy(go);
            FlushDestroy();
        }

        internal static void FlushDestroy()
        {
            while (pendingDestroy.Count > 0)
            {
                Object o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                if (o.destroyed) continue;
                if (o is GameObject go) Destroy(go);
                else if (o is Component c)
                {
                    if (c is Behaviour b) Retire(b, c.gameObject.activeInHierarchy);
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
                else o.destroyed = true;
            }
        }

        static void Destroy(GameObject go)
        {
            bool wasActive = go.activeInHierarchy;
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray()) Retire(b, wasActive);
            foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
            go.transform.parent?.children.Remove(go.transform);
            foreach (Component c in go.components) c.destroyed = true;
            go.destroyed = true;
            objects.Remove(go);
        }

        static void Retire(Behaviour b, bool active)
        {
            if (!b.awoken || b.destroyed) return;
            if (active && b.enabledSelf) Send(b, "OnDisable");
            Send(b, "OnDestroy");
            b.destroyed = true;
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.enabledSelf && b.gameObject.activeInHierarchy && !b.destroyed) Send(b, "OnEnable");
        }

        /// <summary>Runs OnEnable (and a first Awake) or OnDisable down a subtree whose state changed.</summary>
        internal static void Activation(GameObject go, bool nowActive)
        {
            foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
            {
                if (nowActive) Wake(b);
                else if (b.awoken && b.enabledSelf) Send(b, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Activation(child.gameObject, nowActive);
        }

        internal static void Send(Behaviour b, string message)
        {
            Type type = b.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            if (method != null) Guard(() => method.Invoke(b, null), null);
        }

        /// <summary>Like the engine, logs an exception from the project's code and goes on.</summary>
        internal static T Guard<T>(Func<T> call, T fallback)
        {
            try { return call(); }
            catch (Exception e)
            {
                Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Debug.Log("[Error] " + inner);
                return fallback;
            }
        }

        /// <summary>
        /// Stands in for the screen: each active overlay canvas, by sorting order, with every
        /// active element beneath it: position, size, scale and rotation when not plain, the
        /// colour and sprite size of an enabled Image, and the text of an enabled Text.
        /// </summary>
        public static string ScreenListing()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Canvas canvas in objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Canvas>())
                         .Where(c => c != null && c.enabled).OrderBy(c => c.sortingOrder))
            {
                sb.AppendLine($"Canvas {canvas.name} order={canvas.sortingOrder}");
                foreach (Transform child in canvas.transform.children) List(child, new Vector2(1920f, 1080f), 1, sb);
            }
            return sb.ToString();
        }

        /// <summary>Lists an element; its size is its rect's, from its anchors in the parent's size.</summary>
        static void List(Transform t, Vector2 parentSize, int depth, StringBuilder sb)
        {
            if (!t.gameObject.activeSelf) return;
            sb.Append(' ', depth * 2).Append(t.name);
            Vector2 size = parentSize;
            if (t is RectTransform r)
            {
                size = new Vector2((r.anchorMax.x - r.anchorMin.x) * parentSize.x + r.sizeDelta.x, (r.anchorMax.y - r.anchorMin.y) * parentSize.y + r.sizeDelta.y);
                sb.Append(" pos=").Append(r.anchoredPosition).Append(" size=").Append(size);
            }
            if (t.localScale.x != 1f || t.localScale.y != 1f) sb.Append(" scale=").Append(Mathf.Format(t.localScale.x));
            float z = Mathf.DeltaAngle(0f, t.localEulerAngles.z);
            if (Math.Abs(z) > 0.001f) sb.Append(" rot=").Append(Mathf.Format(z));
            if (t.gameObject.GetComponent<Graphic>() is Graphic g && g.enabled)
            {
                sb.Append(" color=").Append(g.color);
                if (g is Image img && img.sprite != null) sb.Append(" sprite=").Append(img.sprite.rect.width.ToString(CultureInfo.InvariantCulture)).Append('x').Append(img.sprite.rect.height.ToString(CultureInfo.InvariantCulture));
                if (g is Text text) sb.Append(" text=\"").Append(text.text).Append('"');
            }
            sb.AppendLine();
            foreach (Transform child in t.children) List(child, size, depth + 1, sb);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Holds only five keys, numbered 0 to 4 in this order, while Unity's KeyCode has many more and
    /// gives every key except None a different number.
    /// </summary>
    public enum KeyCode { None, Escape, T, F6, F7 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressedNow = new HashSet<KeyCode>(), pending = new HashSet<KeyCode>(), taps = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => pressedNow.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);

        /// <summary>Host: the key goes down on the next frame and stays down until Release.</summary>
        public static void Hold(KeyCode key) { if (held.Add(key)) pending.Add(key); }
        public static void Release(KeyCode key) => held.Remove(key);

        /// <summary>Host: the key is down for the next frame only.</summary>
        public static void Press(KeyCode key) { Hold(key); taps.Add(key); }

        internal static void BeginFrame()
        {
            pressedNow.Clear();
            pressedNow.UnionWith(pending);
            pending.Clear();
        }

        internal static void EndFrame()
        {
            foreach (KeyCode key in taps) if (!pending.Contains(key)) held.Remove(key);
            taps.Clear();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        /// <summary>
        /// The cursor starts locked and hidden here, whereas Unity starts with CursorLockMode.None
        /// and a visible cursor.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Returns whatever camera FindObjectOfType gives, with no check of the MainCamera tag that
        /// Unity's Camera.main requires.
        /// </summary>
        public static Camera main => (Camera)Object.FindObjectOfType(typeof(Camera));
    }

    public static class Debug
    {
        /// <summary>Host: every line logged so far.</summary>
        public static readonly List<string> History = new List<string>();

        public static void Log(object message)
        {
            History.Add(message?.ToString());
            Console.WriteLine(message);
        }

        /// <summary>
        /// Goes into the same History and console output as Log, marked only by a text prefix,
        /// whereas Unity records it as a warning-type log entry.
        /// </summary>
        public static void LogWarning(object message) => Log("[Warning] " + message);
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Font : Object
    {
        public Font(string name)
        {
            this.name = name;
            Resources.assets.Add(this);
        }
    }

    public static class Resources
    {
        internal static readonly List<Object> assets = new List<Object>();

        /// <summary>
        /// Searches only the registered assets and the components of objects in Engine.objects, so
        /// the scene's GameObjects are not searched, while Unity's version returns them when asked
        /// for GameObject.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            Object[] all = assets.Where(type.IsInstanceOfType)
                .Concat(Engine.objects.SelectMany(o => o.components).Where(type.IsInstanceOfType)).ToArray();
            Array typed = Array.CreateInstance(type, all.Length);
            Array.Copy(all, typed, all.Length);
            return (Object[])typed;
        }

        public static Object GetBuiltinResource(Type type, string path)
        {
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            return assets.FirstOrDefault(a => a.name == name && type.IsInstanceOfType(a))
                ?? (type == typeof(Font) ? new Font(name) : null);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Bootstrap" };

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys every root object that DontDestroyOnLoad did not keep, at once.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (GameObject go in Engine.objects.ToArray())
                if (go.transform.parent is null && !go.keptOnLoad) Object.Destroy(go);
            Engine.FlushDestroy();
            active = new Scene { name = sceneName };
        }
    }
}
