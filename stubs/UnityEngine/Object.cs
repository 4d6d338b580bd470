// Stand-in for the Unity engine (UnityEngine.dll): objects, game objects, components and the frame loop.
// Only the members the scripts call, plus the host's part marked "stand-in API" (Unity's player loop does it there).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string objectName = string.Empty;
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && c.gameObject != null ? c.gameObject.name : objectName; }
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else objectName = value; }
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            // Destruction happens at once here, OnDestroy included; Unity delays it until after
            // the current frame's Update loop.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            obj.destroyed = true;
        }

        /// <summary>
        /// Does nothing here, but LoadScene in this stub destroys no object anyway, so every object
        /// outlives a scene load as a marked one does in Unity.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static Object Instantiate(Object original)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return go.Clone(null);
            if (original is Component c)
            {
                GameObject copy = c.gameObject.Clone(null);
                return copy.components[c.gameObject.components.IndexOf(c)];
            }
            return (Object)original.MemberwiseClone();
        }

        // Unity's == treats a destroyed object as null.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = ReferenceEquals(x, null) || x.destroyed, yNull = ReferenceEquals(y, null) || y.destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) { return !(x == y); }

        public static implicit operator bool(Object exists) { return exists != null; }

        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }

        // Calls a script message (Awake, Start, Update, OnDestroy, SendMessage...) of any visibility; like Unity,
        // an exception in a script is logged and the loop goes on. Returns false when the script has no such method.
        internal static bool CallMessage(object target, string method, object[] args)
        {
            int count = args == null ? 0 : args.Length;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == count);
                if (m == null) continue;
                try { object r = m.Invoke(target, args); if (r is IEnumerator routine) ((MonoBehaviour)target).StartCoroutine(routine); }
                catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
                return true;
            }
            return false;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>
        /// Every new GameObject gets a RectTransform here; Unity gives a plain Transform.
        /// </summary>
        public GameObject(string name) : this(name, new RectTransform()) { }

        GameObject(string name, Transform t)
        {
            this.name = name;
            transform = t;
            Attach(t);
            scene.Add(this);
        }

        public Transform transform { get; }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }
        internal bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            active = value;
            // Only a first activation's Awake runs here; Unity also calls OnEnable on activation
            // and OnDisable on deactivation, which never happens in this stub.
            if (activeInHierarchy) AwakeTree();
        }

        void AwakeTree()
        {
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray()) mb.AwakeOnce();
            foreach (Transform child in transform.children.ToArray())
                if (child.gameObject.active) child.gameObject.AwakeTree();
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T AddComponent<T>() where T : Component
        {
            foreach (RequireComponent r in typeof(T).GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(r.type.IsInstanceOfType)) Attach((Component)Activator.CreateInstance(r.type, true));
            T c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            if (activeInHierarchy && c is MonoBehaviour mb) mb.AwakeOnce();
            return c;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        internal T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        internal T[] GetComponentsInChildren<T>(bool includeInactive) { return Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray(); }

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Tree(includeInactive)) yield return g;
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, false); }

        internal void SendMessage(string methodName, object value, bool withValue)
        {
            bool received = false;
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
                received |= CallMessage(mb, methodName, withValue ? new[] { value } : null);
            if (!received) Debug.Log("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in scene.Where(g => g.transform.parent == null && g.name == parts[0] && g.active))
                {
                    Transform t = parts.Length > 1 ? root.transform.Find(parts[1]) : root.transform;
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return scene.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray()) c.DestroyComponent();
            transform.Link(null);
            scene.Remove(this);
            destroyed = true;
        }

        internal GameObject Clone(Transform parent)
        {
            Transform t = (Transform)transform.ShallowCopy();
            t.children = new List<Transform>();
            t.parentTransform = null;
            GameObject copy = new GameObject(name, t) { tag = tag, active = active };
            foreach (Component c in components.Where(x => !(x is Transform)))
            {
                Component cc = (Component)c.ShallowCopy();
                cc.Cloned();
                copy.Attach(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.Clone(copy.transform);
            t.Link(parent);
            if (parent == null && copy.activeInHierarchy) copy.AwakeTree();
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public bool CompareTag(string tag) { return gameObject.tag == tag; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        public void SendMessage(string methodName) { gameObject.SendMessage(methodName, null, false); }
        public void SendMessage(string methodName, object value) { gameObject.SendMessage(methodName, value, true); }

        // A copy made by Instantiate gets its own state (listeners are not copied, as in Unity).
        internal virtual void Cloned() { }

        internal void DestroyComponent()
        {
            gameObject.components.Remove(this);
            if (this is MonoBehaviour mb && mb.awoken) CallMessage(mb, "OnDestroy", null);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Turning enabled off or on calls no OnDisable or OnEnable here, unlike Unity; it only
        /// stops Start and Update in Host.Frame.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public sealed class Coroutine { internal IEnumerator routine; }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        List<Pending> pending = new List<Pending>();

        class Pending
        {
            public string name;
            public float due;
            public IEnumerator routine;
        }

        internal override void Cloned()
        {
            awoken = started = false;
            pending = new List<Pending>();
        }

        internal void AwakeOnce()
        {
            if (awoken) return;
            awoken = true;
            CallMessage(this, "Awake", null);
        }

        public void Invoke(string methodName, float time) { pending.Add(new Pending { name = methodName, due = Time.time + time }); }
        public void CancelInvoke() { pending.RemoveAll(p => p.routine == null); }
        public void CancelInvoke(string methodName) { pending.RemoveAll(p => p.routine == null && p.name == methodName); }

        public Coroutine StartCoroutine(IEnumerator routine) { Step(new Pending { routine = routine }); return new Coroutine { routine = routine }; }

        public void StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Step(new Pending { name = methodName, routine = (IEnumerator)m.Invoke(this, null) });
        }

        public void StopCoroutine(string methodName) { pending.RemoveAll(p => p.routine != null && p.name == methodName); }
        public void StopCoroutine(Coroutine routine) { pending.RemoveAll(p => p.routine == routine.routine); }

        // Runs a coroutine to its next yield: WaitForSeconds resumes after that time, anything else next frame.
        void Step(Pending p)
        {
            if (!p.routine.MoveNext()) return;
            // Any other yielded value, a nested Coroutine or WaitForEndOfFrame included, resumes
            // next frame here; Unity waits for a yielded Coroutine to finish.
            p.due = Time.time + (p.routine.Current is WaitForSeconds w ? w.seconds : 0f);
            pending.Add(p);
        }

        internal void RunDue()
        {
            foreach (Pending p in pending.Where(x => x.due <= Time.time).ToArray())
            {
                if (destroyed || !pending.Remove(p)) continue;
                if (p.routine == null) CallMessage(this, p.name, null);
                else
                {
                    try { Step(p); }
                    catch (Exception e) { Debug.Log(e); }
                }
            }
        }
    }

    /// <summary>Stand-in API: the host's part, Unity's player loop. Scripts never call it.</summary>
    public static class Host
    {
        /// <summary>Stand-in API: runs one frame. Start once before a component's first Update, then Update, then due Invokes and coroutines.</summary>
        public static void Frame(float deltaTime = 1f / 60f)
        {
            // Time advances by a fixed step, 1/60 s unless the caller passes another, instead of
            // the real time between frames as in Unity.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            MonoBehaviour[] live = GameObject.scene.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();
            // Only Start, Update, Invokes and coroutines run here; Unity also calls FixedUpdate
            // and LateUpdate every frame, and OnEnable, which this stub never calls.
            foreach (MonoBehaviour mb in live)
            {
                if (mb.destroyed || !mb.enabled || mb.started) continue;
                mb.started = true;
                Object.CallMessage(mb, "Start", null);
            }
            foreach (MonoBehaviour mb in live)
                if (!mb.destroyed && mb.enabled && mb.started) Object.CallMessage(mb, "Update", null);
            foreach (MonoBehaviour mb in live) mb.RunDue();
        }

        /// <summary>Stand-in API: destroys every object, clears the plug-in's record and the clock.</summary>
        public static void Reset()
        {
            foreach (GameObject g in GameObject.scene.ToArray())
                if (g.transform.parent == null) Object.Destroy(g);
            GameObject.scene.Clear();
            AndroidJavaObject.calls.Clear();
            Time.time = 0;
        }
    }
}
