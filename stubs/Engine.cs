// Stand-in for the Unity engine (UnityEngine): objects, components, the transform hierarchy, the
// life cycle called by name, Instantiate, the main-loop SynchronizationContext, Time, Input and
// the devices, with no renderer. Written from what src/ and example/ call; not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            GameObject copy = Clone(original, null, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.SetActive(true);
            return copy;
        }

        static GameObject Clone(GameObject o, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs) {
            var c = new GameObject(o.name) { layer = o.layer, active = o.active };
            c.transform.SetParent(parent, false);
            foreach (var comp in o.components) {
                var n = comp is Transform ? c.transform : c.Attach((Component)Activator.CreateInstance(comp.GetType(), true));
                map[comp] = n;
                pairs.Add((comp, n));
            }
            map[o] = c;
            foreach (var child in o.transform.children.ToList()) Clone(child.gameObject, c.transform, map, pairs);
            return c;
        }

        // Serialized fields: public or [SerializeField]; value types, strings, arrays, curves and
        // engine objects. A reference into the original points at the copy's own object.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    Type ft = f.FieldType;
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    if (!(ft.IsValueType || ft == typeof(string) || ft.IsArray || ft == typeof(AnimationCurve) || typeof(Object).IsAssignableFrom(ft))) continue;
                    object v = f.GetValue(from);
                    if (v is Array a) {
                        var b = (Array)a.Clone();
                        for (int i = 0; i < b.Length; i++) b.SetValue(Remap(b.GetValue(i), map), i);
                        v = b;
                    }
                    f.SetValue(to, Remap(v, map));
                }
        }

        static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out var m) ? m : v;

        public static void Destroy(Object obj) {
            var go = (GameObject)obj;
            go.SetActive(false);
            go.destroyed = true;
            go.transform.SetParent(null);
            Engine.objects.Remove(go);
        }

        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, destroyed;
        public readonly Transform transform;
        public int layer;

        public GameObject(string name = "GameObject") {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component c) {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component {
            var c = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
            if (c is MonoBehaviour m && activeInHierarchy) Engine.Activate(m, true);
            return c;
        }

        public void SetActive(bool value) {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy) Engine.Propagate(this, !was);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        // Components on inactive objects are left out unless includeInactive, as in Unity.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>();
            void Visit(GameObject go) {
                if (!includeInactive && !go.activeInHierarchy) return;
                found.AddRange(go.components.OfType<T>());
                foreach (var child in go.transform.children) Visit(child.gameObject);
            }
            Visit(gameObject);
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        public bool enabled {
            get => m_Enabled;
            set {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour m && gameObject.activeInHierarchy && m.awoken) Engine.Call(m, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => m_Enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        public void StartCoroutine(IEnumerator routine) => Engine.Advance(new Engine.Routine { owner = this, body = routine });
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays = true) {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public Vector3 position {
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }
        public Quaternion rotation {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // The engine's main loop, run by the host program (example/) one frame at a time.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly MainLoopContext context = new MainLoopContext();
        static long frame;
        static double fixedTime;

        internal class Routine { public MonoBehaviour owner; public IEnumerator body; public float until; }

        static Engine() => SynchronizationContext.SetSynchronizationContext(context);

        public static IReadOnlyList<GameObject> Objects => objects;

        public static void RunFrame() {
            frame++;
            Time.time = frame / 60f;
            context.RunPosted();
            Send("Start", m => !m.started && (m.started = true));
            for (; fixedTime + Time.fixedDeltaTime <= frame / 60.0 + 1e-9; fixedTime += Time.fixedDeltaTime) {
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate", m => m.started);
                Physics.Step();
            }
            Time.deltaTime = 1 / 60f;
            Send("Update", m => m.started);
            foreach (var r in routines.ToList())
                if (routines.Contains(r) && Time.time >= r.until) Advance(r);
            Send("LateUpdate", m => m.started);
            Input.EndFrame();
        }

        internal static void Send(string message, Func<MonoBehaviour, bool> when) {
            foreach (var m in objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList())
                if (m.isActiveAndEnabled && when(m)) Call(m, message);
        }

        internal static void Call(MonoBehaviour m, string message) {
            var key = (m.GetType(), message);
            if (!methods.TryGetValue(key, out var method)) {
                for (Type t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = method;
            }
            try { method?.Invoke(m, null); }
            catch (TargetInvocationException e) { Print(e.InnerException); }
        }

        internal static void Print(Exception e) => Console.WriteLine(e);

        // An object became active (Awake the first time, then OnEnable) or inactive (OnDisable).
        internal static void Propagate(GameObject go, bool nowActive) {
            foreach (var m in go.components.OfType<MonoBehaviour>().ToList()) Activate(m, nowActive);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.active) Propagate(child.gameObject, nowActive);
        }

        internal static void Activate(MonoBehaviour m, bool nowActive) {
            if (nowActive && !m.awoken) { m.awoken = true; Call(m, "Awake"); }
            if (!m.enabled || m.gameObject.destroyed && nowActive) return;
            if (!nowActive) routines.RemoveAll(r => r.owner == m);
            Call(m, nowActive ? "OnEnable" : "OnDisable");
        }

        internal static void Advance(Routine r) {
            try {
                if (r.body.MoveNext()) {
                    r.until = Time.time + (r.body.Current is WaitForSeconds w ? w.seconds : 1e-4f);
                    if (!routines.Contains(r)) routines.Add(r);
                    return;
                }
            }
            catch (Exception e) { Print(e); }
            routines.Remove(r);
        }

        // Runs what awaits post, once a frame, so an await resumes on a later frame.
        class MainLoopContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> posted = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public void RunPosted() {
                for (int n = posted.Count; n > 0; n--) {
                    var (d, state) = posted.Dequeue();
                    try { d(state); }
                    catch (Exception e) { Print(e); }
                }
            }
        }
    }

    public static class Application
    {
        public static void Quit() => Engine.Send("OnApplicationQuit", m => true);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1 / 60f;
        public static float fixedDeltaTime => 0.02f;
        public static float time { get; internal set; }
    }

    public enum KeyCode { None, W, A, S, D, Space, LeftShift, R, Mouse0, Mouse1 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Vector2 mouse;

        public static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        public static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        public static void MoveMouse(float dx, float dy) => mouse = new Vector2(dx, dy);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static float GetAxisRaw(string axis) => axis switch {
            "Horizontal" => (GetKey(KeyCode.D) ? 1 : 0) - (GetKey(KeyCode.A) ? 1 : 0),
            "Vertical" => (GetKey(KeyCode.W) ? 1 : 0) - (GetKey(KeyCode.S) ? 1 : 0),
            "Mouse X" => mouse.x,
            "Mouse Y" => mouse.y,
            _ => 0
        };

        internal static void EndFrame() { down.Clear(); up.Clear(); mouse = default; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }

    public enum CursorLockMode { None, Locked }
    public static class Cursor { public static CursorLockMode lockState; }

    public class Camera : Behaviour { public float fieldOfView = 60; }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
        public void Play() => Console.WriteLine($"{gameObject.name} plays, pitch {pitch:F2}");
    }

    public class Renderer : Component { public bool enabled = true; }

    public class MeshRenderer : Renderer
    {
        Material own;
        public Material material { get => own ??= new Material(); set => own = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public Color color = new Color(1, 1, 1);
        public float GetFloat(int id) => floats.TryGetValue(id, out var f) ? f : 0;
        public void SetFloat(int id, float value) => floats[id] = value;
    }

    public static class Shader { public static int PropertyToID(string name) => name.GetHashCode(); }

    public class Texture2D : Object { }

    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class DisallowMultipleComponent : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
}
