// Stand-in of the Unity engine (objects, components, transforms, behaviours, the frame loop):
// just what the Welnerix scripts call, doing that work plainly. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal float destroyAt = -1f;
        [NonSerialized] static readonly List<Object> pendingDestroy = new List<Object>();
        string m_name = string.Empty;
        public string name { get { return m_name; } set { m_name = value ?? string.Empty; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        /// <summary>
        /// RuntimeHelpers.GetHashCode can repeat for different objects, so the IDs in this stub can
        /// clash. Unity's instance IDs are unique among loaded objects.
        /// </summary>
        public int GetInstanceID() { return GetHashCode(); }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            obj.destroyAt = Time.time + Mathf.Max(0f, t);
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }
        public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() { destroyed = true; }

        internal static void RunPendingDestroys()
        {
            foreach (Object o in pendingDestroy.ToArray())
                if (o.destroyed || o.destroyAt <= Time.time) { pendingDestroy.Remove(o); if (!o.destroyed) o.DestroyNow(); }
        }
        internal static void ClearPending() { pendingDestroy.Clear(); }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, position, rotation); }
        /// <summary>
        /// Awake and OnEnable run on the clone's active behaviours before it is put under parent,
        /// so those calls see the clone at the scene root. In Unity, the copy is already under
        /// parent when they run.
        /// </summary>
        public static Object Instantiate(Object original, Transform parent) { Object c = Cloner.Clone(original, null, null); Cloner.Root(c).SetParent(parent, false); return c; }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, position, rotation); }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal static readonly List<GameObject> all = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] Transform m_transform;
        [NonSerialized] bool m_active = true;
        [NonSerialized] internal bool isAsset;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }
        internal GameObject(string name, bool bare, params Type[] types)
        {
            this.name = name;
            all.Add(this);
            if (bare) return;
            AttachTransform(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type t in types) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal void AttachTransform(Transform t) { m_transform = t; t.gameObject = this; components.Insert(0, t); }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_active; } }
        public bool activeInHierarchy { get { return !destroyed && !isAsset && m_active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            Lifecycle.Switch(this, () => m_active = value);
        }
        internal void SetActiveQuiet(bool value) { m_active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour && activeInHierarchy) Lifecycle.Enable((Behaviour)c);
            return c;
        }
        internal void RemoveComponent(Component c) { components.Remove(c); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T[] GetComponents<T>() { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            found.AddRange(g.GetComponents<T>());
            foreach (Transform c in g.transform) Collect(c.gameObject, includeInactive, found);
        }
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                // This stub searches the parents whether or not their objects are active. Unity's
                // GetComponentInParent skips inactive objects.
                if (c != null && !c.Equals(null)) return c;
            }
            return default(T);
        }

        /// <summary>
        /// This stub calls receivers even when the object is inactive. Unity sends no messages to
        /// inactive objects.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                MethodInfo m = Lifecycle.FindMethod(c.GetType(), methodName);
                if (m == null) continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object r;
                try { r = m.Invoke(c, ps.Length == 0 ? null : new object[] { value }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); continue; }
                if (r is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                bool absolute = name.StartsWith("/");
                string[] parts = name.Trim('/').Split('/');
                foreach (GameObject g in all.ToArray())
                {
                    if (g.destroyed || g.name != parts[0] || (absolute && g.transform.parent != null)) continue;
                    Transform t = g.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }
        /// <summary>
        /// A tag that was never defined gives an empty array in this stub, unlike Unity, which
        /// throws for an undefined tag. FindGameObjectWithTag and FindWithTag come through here and
        /// give null in that case.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform c in transform.Cast<Transform>().ToArray()) c.gameObject.DestroyNow();
            foreach (Behaviour b in Lifecycle.ActiveBehaviours(this)) if (b.gameObject == this) Lifecycle.Disable(b);
            foreach (Component c in components.ToArray()) { Lifecycle.Call(c, "OnDestroy"); c.destroyed = true; }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;
        public GameObject gameObject { get { return m_gameObject; } internal set { m_gameObject = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public new string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string t) { return gameObject.CompareTag(t); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { gameObject.SendMessage(methodName, null, options); }
        public override string ToString() { return (gameObject != null ? gameObject.name : "") + " (" + GetType().FullName + ")"; }

        internal override void DestroyNow()
        {
            // Destroying a Transform does nothing here, with no message. Unity also refuses, but
            // it logs an error.
            if (destroyed || this is Transform) return;
            if (this is Behaviour && ((Behaviour)this).isActiveAndEnabled) Lifecycle.Disable((Behaviour)this);
            Lifecycle.Call(this, "OnDestroy");
            destroyed = true;
            gameObject.RemoveComponent(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent { get { return m_parent; } set { SetParent(value); } }
        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
        public int GetSiblingIndex() { return m_parent == null && gameObject.isAsset ? 0 : (m_parent == null ? SceneRoots() : m_parent.children).IndexOf(this); }
        public void SetSiblingIndex(int i)
        {
            if (m_parent == null && gameObject.isAsset) return;
            if (m_parent == null)
            {
                // The scene's roots keep their order in GameObject.all.
                List<Transform> roots = SceneRoots();
                roots.Remove(this);
                GameObject.all.Remove(gameObject);
                i = Mathf.Clamp(i, 0, roots.Count);
                GameObject.all.Insert(i == roots.Count ? GameObject.all.Count : GameObject.all.IndexOf(roots[i].gameObject), gameObject);
                return;
            }
            m_parent.children.Remove(this);
            m_parent.children.Insert(Mathf.Clamp(i, 0, m_parent.children.Count), this);
        }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        static List<Transform> SceneRoots() { return GameObject.all.Where(g => !g.destroyed && g.transform != null && g.transform.m_parent == null).Select(g => g.transform).ToList(); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            Lifecycle.Switch(gameObject, () =>
            {
                if (m_parent != null) m_parent.children.Remove(this);
                m_parent = p;
                if (p != null) p.children.Add(this);
                if (worldPositionStays)
                {
                    position = pos; rotation = rot;
                    Vector3 ps = p == null ? new Vector3(1, 1, 1) : p.lossyScale;
                    localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
                }
            });
        }
        static float Div(float a, float b) { return b == 0 ? a : a / b; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                t = t.children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
        public Transform FindChild(string path) { return Find(path); }

        public Vector3 lossyScale { get { Vector3 s = m_parent == null ? new Vector3(1, 1, 1) : m_parent.lossyScale; return Vector3.Scale(s, localScale); } }
        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(rotation) * (p - position);
            Vector3 s = lossyScale;
            return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
        }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        public void Rotate(Vector3 euler) { localRotation = localRotation * Quaternion.Euler(euler); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Translate(Vector3 d) { position += TransformDirection(d); }
        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 point)
        {
            Vector3 d = point - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 30);
        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken, started, enabledNow;
        bool m_enabled = true;
        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                bool was = isActiveAndEnabled;
                m_enabled = value;
                if (was && !isActiveAndEnabled) Lifecycle.Disable(this);
                else if (!was && isActiveAndEnabled) Lifecycle.Enable(this);
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && !destroyed && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        [NonSerialized] internal readonly List<Invocation> invocations = new List<Invocation>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)Lifecycle.FindMethod(GetType(), methodName).Invoke(this, null)); }
        public void StopCoroutine(Coroutine c) { if (c != null) { c.done = true; coroutines.Remove(c); } }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in coroutines.Where(c => c.routine == routine).ToArray()) StopCoroutine(c); }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) StopCoroutine(c); }

        public void Invoke(string methodName, float time) { invocations.Add(new Invocation { method = methodName, at = Time.time + time, period = -1f }); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { invocations.Add(new Invocation { method = methodName, at = Time.time + time, period = repeatRate }); }
        public void CancelInvoke() { invocations.Clear(); }
        public void CancelInvoke(string methodName) { invocations.RemoveAll(i => i.method == methodName); }
        public bool IsInvoking(string methodName) { return invocations.Any(i => i.method == methodName); }
        public static void print(object message) { Debug.Log(message); }

        internal void RunInvocations()
        {
            foreach (Invocation i in invocations.ToArray())
            {
                if (i.at > Time.time || !invocations.Contains(i)) continue;
                if (i.period > 0f) i.at += i.period; else invocations.Remove(i);
                Lifecycle.Call(this, i.method);
            }
        }
        internal void RunCoroutines() { foreach (Coroutine c in coroutines.ToArray()) if (!c.done && c.Ready()) c.Step(); }
    }

    internal class Invocation { public string method; public float at, period; }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitingOn;
        float resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; stack.Push(routine); }

        internal bool Ready()
        {
            if (waitingOn is Coroutine) return ((Coroutine)waitingOn).done;
            return Time.time >= resumeAt;
        }

        internal void Step()
        {
            waitingOn = null;
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); stack.Clear(); break; }
                if (!more) { stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator) { stack.Push((IEnumerator)y); continue; }
                // Both null and WaitForEndOfFrame wait until Time.time passes the current time.
                // They resume on a later frame, and with timeScale at 0 they never resume. In
                // Unity, null resumes on the next frame at any time scale, and WaitForEndOfFrame
                // resumes at the end of the same frame. WaitForSeconds(0) can resume later in the
                // same frame here, while Unity waits at least one frame.
                if (y is WaitForSeconds) resumeAt = Time.time + ((WaitForSeconds)y).seconds;
                else if (y is Coroutine) waitingOn = y;
                else resumeAt = Time.time + 1e-6f;
                return;
            }
            done = true;
            owner.coroutines.Remove(this);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        /// <summary>
        /// This stub only runs the constructor. Unity also calls Awake and OnEnable on a new
        /// ScriptableObject.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) { return (ScriptableObject)Activator.CreateInstance(type, true); }
    }

    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float fixedDeltaTime = 0.02f;
        public static float timeScale = 1f;
        public static int frameCount;
    }

    public static class Debug
    {
        /// <summary>The host's view of the console: every line logged, in order.</summary>
        public static event Action<string> Logged;
        public static void Log(object message) { Write(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Write("Warning: " + message); }
        public static void LogError(object message) { Write("Error: " + message); }
        public static void LogException(Exception e)
        {
            string at = (e.StackTrace ?? string.Empty).Split('\n').FirstOrDefault(l => !l.Contains("System.Reflection")) ?? string.Empty;
            Write("Exception: " + e.GetType().Name + ": " + e.Message + " " + at.Trim());
        }
        static void Write(string s) { if (Logged != null) Logged(s); else Console.WriteLine(s); }
    }

    public static class Resources
    {
        /// <summary>What the host has put under each path, as the engine's Resources folders would hold it.</summary>
        public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
        public static Object Load(string path) { Object o; return Assets.TryGetValue(path, out o) ? o : null; }
        public static Object Load(string path, Type type) { Object o = Load(path); return o != null && type.IsInstanceOfType(o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
    }

    /// <summary>The engine's player loop, run by the host: one call a frame.</summary>
    public static class Engine
    {
        public static void Frame(float dt)
        {
            Time.unscaledDeltaTime = dt;
            Time.deltaTime = dt * Time.timeScale;
            // FixedUpdate runs exactly once a frame, with fixedDeltaTime set to that frame's
            // deltaTime. Unity keeps a fixed step and runs FixedUpdate zero or more times a frame
            // to catch up.
            Time.fixedDeltaTime = Time.deltaTime;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            foreach (MonoBehaviour b in Live()) if (!b.started && b.isActiveAndEnabled) { b.started = true; Lifecycle.Call(b, "Start"); }
            foreach (MonoBehaviour b in Live()) if (b.started && b.isActiveAndEnabled) Lifecycle.Call(b, "FixedUpdate");
            Physics.Step(Time.deltaTime);
            foreach (MonoBehaviour b in Live()) if (b.started && b.isActiveAndEnabled) Lifecycle.Call(b, "Update");
            foreach (MonoBehaviour b in Live()) if (b.isActiveAndEnabled) b.RunInvocations();
            foreach (MonoBehaviour b in Live()) if (b.gameObject.activeInHierarchy) b.RunCoroutines();
            foreach (MonoBehaviour b in Live()) if (b.started && b.isActiveAndEnabled) Lifecycle.Call(b, "LateUpdate");
            Object.RunPendingDestroys();
            Input.EndFrame();
        }

        /// <summary>Makes an object and its children a prefab: an asset outside the scene, which Instantiate copies into it.</summary>
        public static void MakePrefab(GameObject root)
        {
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true)) { t.gameObject.isAsset = true; GameObject.all.Remove(t.gameObject); }
        }

        /// <summary>Switches on the roots of a loaded scene: every object is active before the first Awake runs.</summary>
        public static void Activate(IEnumerable<GameObject> roots)
        {
            List<GameObject> list = roots.ToList();
            foreach (GameObject r in list) r.SetActiveQuiet(true);
            foreach (GameObject r in list) foreach (Behaviour b in Lifecycle.ActiveBehaviours(r)) Lifecycle.Enable(b);
        }

        /// <summary>What the engine's serializer does to an object it reads from a scene or asset file: no serialized list, array or plain object is left null.</summary>
        public static void Deserialized(Object o) { Cloner.Fill(o, 0); }

        /// <summary>Drops every object of the scene, as loading an empty scene would.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.all.ToArray()) if (g.transform == null || g.transform.parent == null) g.DestroyNow();
            GameObject.all.Clear();
            Object.ClearPending();
            Resources.Assets.Clear();
            Time.time = 0f; Time.timeScale = 1f; Time.frameCount = 0;
            Input.Reset();
        }

        static List<MonoBehaviour> Live()
        {
            return GameObject.all.ToArray().Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>().ToArray()).Where(b => !b.destroyed).ToList();
        }
    }

    internal static class Lifecycle
    {
        static readonly Dictionary<string, MethodInfo> cache = new Dictionary<string, MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (cache.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
            cache[key] = m;
            return m;
        }

        /// <summary>Calls a message such as Update on a component, if it has one; an IEnumerator result runs as a coroutine.</summary>
        internal static void Call(Component c, string name, object arg = null)
        {
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return;
            object r;
            try { r = m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
            if (r is IEnumerator && c is MonoBehaviour) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
        }

        internal static List<Behaviour> ActiveBehaviours(GameObject g)
        {
            return g.GetComponentsInChildren<Behaviour>(true).Where(b => b.isActiveAndEnabled).ToList();
        }

        /// <summary>Makes a change to an object's place or state, then disables and enables the behaviours it switched off and on.</summary>
        internal static void Switch(GameObject g, Action change)
        {
            List<Behaviour> before = ActiveBehaviours(g);
            change();
            List<Behaviour> after = ActiveBehaviours(g);
            foreach (Behaviour b in before) if (!after.Contains(b)) Disable(b);
            foreach (Behaviour b in after) if (!before.Contains(b)) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.isActiveAndEnabled && !b.enabledNow) { b.enabledNow = true; Call(b, "OnEnable"); }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enabledNow) return;
            b.enabledNow = false;
            if (b is MonoBehaviour && !b.gameObject.activeInHierarchy) ((MonoBehaviour)b).StopAllCoroutines();
            Call(b, "OnDisable");
        }
    }

    /// <summary>Instantiate: copies an object as the engine's serializer does.</summary>
    internal static class Cloner
    {
        internal static Transform Root(Object o) { return o is GameObject ? ((GameObject)o).transform : ((Component)o).transform; }

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject source = original is GameObject ? (GameObject)original : original is Component ? ((Component)original).gameObject : null;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            List<Behaviour> created = new List<Behaviour>();
            GameObject root = CloneTree(source, null, map, created);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> kv in map.ToArray())
                if (kv.Key is Component) CopyFields(kv.Key, kv.Value, map, 0);
            root.transform.localPosition = position ?? source.transform.position;
            root.transform.localRotation = rotation ?? source.transform.rotation;
            foreach (Behaviour b in created) if (b.gameObject.activeInHierarchy) Lifecycle.Enable(b);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Behaviour> created)
        {
            GameObject g = new GameObject(src.name, true);
            map[src] = g;
            g.tag = src.tag; g.layer = src.layer;
            g.SetActiveQuiet(src.activeSelf);
            foreach (Component c in src.components)
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = g;
                map[c] = copy;
                if (copy is Transform) g.AttachTransform((Transform)copy); else g.components.Add(copy);
                if (copy is Behaviour) created.Add((Behaviour)copy);
            }
            if (parent != null) { g.transform.m_parent = parent; parent.children.Add(g.transform); }
            foreach (Transform child in src.transform) CloneTree(child.gameObject, g.transform, map, created);
            return g;
        }

        static bool EngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!EngineType(t) && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!EngineType(t) && !Serializable(f.FieldType)) continue;
                    object v = Copy(f.GetValue(from), map, depth + 1);
                    f.SetValue(to, v ?? (EngineType(t) ? null : Empty(f.FieldType, depth + 1)));
                }
            }
        }

        /// <summary>The serializer keeps no null list, array or plain serializable object: it reads each back empty.</summary>
        internal static object Empty(Type t, int depth)
        {
            if (depth > 7 || typeof(Object).IsAssignableFrom(t) || t == typeof(string) || t.IsValueType || typeof(Delegate).IsAssignableFrom(t)) return null;
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (t.IsAbstract || t.IsInterface || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            object o = Activator.CreateInstance(t, true);
            if (!(o is IList)) Fill(o, depth);
            return o;
        }

        internal static void Fill(object o, int depth)
        {
            for (Type t = o.GetType(); t != null && !EngineType(t) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) && Serializable(f.FieldType) && f.GetValue(o) == null)
                        f.SetValue(o, Empty(f.FieldType, depth + 1));
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || EngineType(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.Assembly == typeof(object).Assembly) return false;
            // This stub treats fields of delegate type as serializable, so Instantiate copies them
            // and points a delegate bound to a copied object at its copy. Unity's serializer skips
            // plain delegate fields.
            return t.IsSerializable || typeof(Delegate).IsAssignableFrom(t);
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum) return v;
            object mapped;
            if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
            if (v is Delegate)
            {
                Delegate d = (Delegate)v;
                if (d.Target != null && map.TryGetValue(d.Target, out mapped)) return Delegate.CreateDelegate(d.GetType(), mapped, d.Method);
                return v;
            }
            Type t = v.GetType();
            if (t.IsValueType && (EngineType(t) || t.Assembly == typeof(object).Assembly)) return v;
            if (depth > 10) return null;
            if (v is Array)
            {
                Array a = (Array)v, n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (v is IList && t.IsGenericType)
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object o in (IList)v) n.Add(Copy(o, map, depth + 1));
                return n;
            }
            if (!EngineType(t) && !Serializable(t)) return null;
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, copy, map, depth);
            return copy;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
