// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events): only what the plug-in uses, and
// what the host needs to drive it. Objects live over a Transform tree; messages are found by name,
// as Unity finds them; PlayerLoop.Step runs one frame. Not the real engine: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        // Every object not yet destroyed, in the order made, which is the order frames visit them.
        internal static readonly List<Object> live = new List<Object>();
        internal bool destroyed;
        public string name;

        protected Object() { live.Add(this); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        /// <summary>
        /// Equals compares references only, so a destroyed object is not Equals(null) here though
        /// it is == null; in Unity both are true.
        /// </summary>
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
        }

        /// <summary>
        /// The object goes at once, where Unity destroys it at the end of the frame; a behaviour
        /// gets only OnDestroy here, where Unity first sends OnDisable to one that is active and
        /// enabled.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject g)
            {
                foreach (var c in g.transform.children.ToArray()) Destroy(c.gameObject);
                foreach (var c in g.components.ToArray()) Destroy(c);
                g.transform.SetParent(null, false);
            }
            else if (o is Component c)
            {
                (c as MonoBehaviour)?.Send("OnDestroy");
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
            live.Remove(o);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool activeSelf = true;
        public Transform transform { get; }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        internal bool activeInHierarchy { get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Send("Awake");
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

        /// <summary>
        /// No OnEnable is sent here, on reactivation or anywhere else, where Unity sends it to each
        /// behaviour that becomes active and enabled.
        /// </summary>
        public void SetActive(bool on)
        {
            var was = transform.GetComponentsInChildren<MonoBehaviour>(false);
            activeSelf = on;
            if (!on) foreach (var b in was) if (b.enabled) b.Send("OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        /// <summary>
        /// Inactive parents are searched here too, where Unity's GetComponentInParent with no
        /// argument returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (var c in t.children) Collect(c, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        bool on = true;

        public bool enabled
        {
            get { return on; }
            set
            {
                bool was = isActiveAndEnabled;
                on = value;
                if (was && !value) (this as MonoBehaviour)?.Send("OnDisable");
            }
        }

        public bool isActiveAndEnabled { get { return on && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        // Unity calls its messages by name, private ones too.
        internal void Send(string message)
        {
            var m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }

    // The host's side: one frame of the game.
    public static class PlayerLoop
    {
        // Start once, then Update, on each live, enabled MonoBehaviour of an active GameObject.
        // The frame's input is used up after it.
        public static void Step()
        {
            foreach (var b in Object.live.OfType<MonoBehaviour>().ToArray())
            {
                if (b.destroyed || !b.isActiveAndEnabled) continue;
                if (!b.started) { b.started = true; b.Send("Start"); }
                if (!b.destroyed && b.isActiveAndEnabled) b.Send("Update");
            }
            Input.EndFrame();
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public virtual Vector3 localPosition { get; set; }
        public Vector3 localEulerAngles { get; set; }

        /// <summary>
        /// worldPositionStays is ignored and the local position is kept, where Unity with true
        /// changes the local position so the world position stays the same.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        // Where this transform sits in the world; nothing is turned or scaled here.
        public Vector3 position { get { return (parent == null ? Vector2.zero : (Vector2)parent.position) + localPosition; } }
    }

    // The rect follows from the parent's rect, the anchors, sizeDelta and pivot, as in Unity.
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition, sizeDelta = new Vector2(100f, 100f), pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect { get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                var size = new Vector2(pr.width, pr.height) * (anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        // The point in the parent's rect that anchoredPosition counts from.
        Vector2 AnchorPoint
        {
            get
            {
                var pr = ParentRect;
                var a = anchorMin + (anchorMax - anchorMin) * pivot;
                return new Vector2(pr.xMin + pr.width * a.x, pr.yMin + pr.height * a.y);
            }
        }

        public override Vector3 localPosition
        {
            get { return AnchorPoint + anchoredPosition; }
            set { anchoredPosition = (Vector2)value - AnchorPoint; }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - sizeDelta * pivot; }
            set { var d = value - offsetMin; sizeDelta = sizeDelta - d; anchoredPosition = anchoredPosition + d * (Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + sizeDelta * (Vector2.one - pivot); }
            set { var d = value - offsetMax; sizeDelta = sizeDelta + d; anchoredPosition = anchoredPosition + d * pivot; }
        }
    }

    public static class RectTransformUtility
    {
        // On an overlay canvas screen space is world space, so no camera is needed.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screen, Camera cam, out Vector2 local)
        {
            local = screen - rect.position;
            return true;
        }
    }

    public struct Rect
    {
        public float xMin, yMin, width, height;
        public Rect(float x, float y, float width, float height) { xMin = x; yMin = y; this.width = width; this.height = height; }
        public float xMax { get { return xMin + width; } }
        public float yMax { get { return yMin + height; } }
        public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c)
        {
            return Byte(c.r) + Byte(c.g) + Byte(c.b);
        }

        static string Byte(float f) { return Mathf.RoundToInt(Mathf.Clamp(f, 0f, 1f) * 255f).ToString("X2"); }
    }

    public static class Mathf
    {
        public const float Deg2Rad = (float)(Math.PI / 180.0);
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Tan(float f) { return (float)Math.Tan(f); }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static float Round(float f) { return (float)Math.Round(f); }
        public static int RoundToInt(float f) { return (int)Round(f); }
    }

    public enum KeyCode { None, Escape }

    // The host sets the mouse and keys; what happens once (a press, a key, typed text, movement)
    // lasts one frame.
    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseHeld, mousePressed;
        public static KeyCode keyPressed;
        public static string inputString = "";
        // The mouse's movement this frame, in counts.
        public static float mouseCountsX;

        /// <summary>
        /// Only button 0, the left button, is ever down here; Unity also reports the right and
        /// middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) { return button == 0 && mousePressed; }
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetKeyDown(KeyCode key) { return key == keyPressed; }

        // Unity's default mouse axis sensitivity is 0.1 per count.
        public static float GetAxis(string axis) { return axis == "Mouse X" ? mouseCountsX * 0.1f : 0f; }

        internal static void EndFrame()
        {
            mousePressed = false;
            keyPressed = KeyCode.None;
            inputString = "";
            mouseCountsX = 0f;
        }
    }

    /// <summary>
    /// Values live only in memory for the process, where Unity keeps them on disk between runs.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public static float GetFloat(string key, float defaultValue) { return floats.TryGetValue(key, out var v) ? v : defaultValue; }
        public static void SetFloat(string key, float value) { floats[key] = value; }
    }

    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public sealed class Camera : Behaviour { }

    public class Material : Object { }
}

namespace UnityEngine.Events
{
    public enum UnityEventCallState { Off, RuntimeOnly }

    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> runtime = new List<Action<T0>>();
        readonly List<Action<T0>> persistent = new List<Action<T0>>();
        readonly List<UnityEventCallState> states = new List<UnityEventCallState>();

        public void AddListener(Action<T0> call) { runtime.Add(call); }

        // The host's side: a listener set up in the editor, saved with the scene.
        public void AddPersistentListener(Action<T0> call)
        {
            persistent.Add(call);
            states.Add(UnityEventCallState.RuntimeOnly);
        }

        public int GetPersistentEventCount() { return persistent.Count; }
        public void SetPersistentListenerState(int index, UnityEventCallState state) { states[index] = state; }

        public void Invoke(T0 arg)
        {
            for (int i = 0; i < persistent.Count; i++)
                if (states[i] != UnityEventCallState.Off) persistent[i](arg);
            foreach (var call in runtime.ToArray()) call(arg);
        }
    }
}
