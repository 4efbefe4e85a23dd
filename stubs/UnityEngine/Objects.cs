// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string objName;

        public string name
        {
            // A name never set gives the type's name here, so a fresh ScriptableObject is called
            // by its class name, unlike Unity, where it has an empty name.
            get => this is Component c && c.go != null ? c.go.name : objName ?? GetType().Name;
            set { if (this is Component c && c.go != null) c.go.name = value; else objName = value; }
        }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);
        public override bool Equals(object o) => o is Object ob ? this == ob : o is null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) => Engine.Destroy(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.go;
            if (go != null) go.transform.Root.gameObject.persistent = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Live.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().Where(c => !c.destroyed).ToArray();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Clone(original, (t, o) => { t.position = position; t.rotation = rotation; });

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Engine.Clone(original, (t, o) =>
            {
                t.SetParent(parent, worldPositionStays);
                if (!worldPositionStays) { t.localPos = o.localPos; t.localRot = o.localRot; t.localScl = o.localScl; }
            });
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only runs the constructor, unlike Unity, which also calls Awake and OnEnable on the new
        /// instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool activeSelfValue = true, persistent, isPlaceholder;
        [NonSerialized] internal GameObject placeholderOwner;
        [NonSerialized] internal string tagValue = "Untagged";

        public GameObject() : this("GameObject") { }
        public GameObject(string name)
        {
            this.name = name;
            AddInternal(new Transform());
            Engine.Register(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => activeSelfValue && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Accepts any string, unlike Unity, which throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }

        internal T AddInternal<T>(T c) where T : Component
        {
            c.go = this;
            components.Add(c);
            Engine.Added(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = AddInternal((Component)Activator.CreateInstance(type, true));
            if (!Engine.Building && activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (value) isPlaceholder = false;
            Engine.ActiveChanged(this, was);
        }

        /// <summary>
        /// Matches the whole name only, so "Parent/Child" never finds anything, unlike Unity, which
        /// reads a name with slashes as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Engine.Live.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
        // Tag first: some levels search once per queued wave every frame.
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.Live.Where(g => g.tagValue == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public string tag { get => go.tag; set => go.tag = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (go != null && go.activeInHierarchy && this is MonoBehaviour mb && mb.awoken)
                    Engine.Send(mb, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledValue && go != null && go.activeInHierarchy;
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal IEnumerator root;
        internal string methodName;
        internal object waitFor;
        internal bool done;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        [NonSerialized] internal List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return Engine.StartCoroutine(this, (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }), methodName);
        }

        public void StopCoroutine(IEnumerator routine) => coroutines.ForEach(c => { if (c.root == routine) c.done = true; });
        public void StopCoroutine(string methodName) => coroutines.ForEach(c => { if (c.methodName == methodName) c.done = true; });
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 localPos, localScl = Vector3.one;
        [NonSerialized] internal Quaternion localRot = Quaternion.identity;

        internal Transform Root => parentT is null ? this : parentT.Root;

        internal void SetParentRaw(Transform p)
        {
            parentT = p;
            p.children.Add(this);
        }

        public Transform parent { get => parentT; set => SetParent(value, true); }

        internal void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 wp = position, ws = LossyScale;
            Quaternion wr = rotation;
            bool was = go.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p is null ? Vector3.one : p.LossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            Engine.ActiveChanged(go, was);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        internal Vector3 LossyScale => parentT is null ? localScl : localScl.Scaled(parentT.LossyScale);

        internal Vector3 TransformPoint(Vector3 p) => position + Quaternion.Rotate(rotation, p.Scaled(LossyScale));

        public Vector3 position
        {
            get => parentT is null ? localPos : parentT.TransformPoint(localPos);
            set
            {
                if (parentT is null) { localPos = value; return; }
                Vector3 d = Quaternion.Rotate(parentT.rotation.Inverse, value - parentT.position), s = parentT.LossyScale;
                localPos = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Quaternion rotation
        {
            get => parentT is null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT is null ? value : parentT.rotation.Inverse * value;
        }

        public Vector3 eulerAngles { get => rotation.ToEuler(); set => rotation = Quaternion.FromEuler(value); }
        public Vector3 localEulerAngles { get => localRot.ToEuler(); set => localRot = Quaternion.FromEuler(value); }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
