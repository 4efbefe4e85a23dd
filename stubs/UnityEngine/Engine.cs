// Stand-in for the Unity player loop: scenes, messages in Unity's order, coroutines, destruction, Instantiate,
// trigger overlaps and the blank placeholders that stand in for missing scene data and art.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The engine's part that the start program drives: scene registry, boot and one frame step.</summary>
    public static class Engine
    {
        /// <summary>
        /// Fixed steps here last one 60 Hz frame, where Unity's default Fixed Timestep is 0.02 s,
        /// so FixedUpdate and triggers run about once per frame at the nominal frame rate.
        /// </summary>
        internal const float FrameTime = 1f / 60f;
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Assembly stubs = typeof(Engine).Assembly;
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> Live = new List<GameObject>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static Camera mainCamera;
        static readonly List<Object> toDestroy = new List<Object>();
        static readonly List<MonoBehaviour> toStart = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<(Collider2D, Collider2D), bool> touching = new Dictionary<(Collider2D, Collider2D), bool>();
        static readonly HashSet<string> reported = new HashSet<string>();
        static List<GameObject> building;
        static string pendingScene;
        static AsyncOperation pendingAsync;
        static float fixedAccum;
        static readonly HashSet<GameObject> mouseOver = new HashSet<GameObject>();

        internal static bool Building => building != null;
        internal static string ActiveScene = "";
        internal static string DataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-data");

        /// <summary>The folder that stands for Application.persistentDataPath (save.dat, PlayerPrefs, Steam).</summary>
        public static void SetDataPath(string dir)
        {
            DataPath = System.IO.Path.GetFullPath(dir);
            System.IO.Directory.CreateDirectory(DataPath);
            PlayerPrefs.Reload();
        }

        /// <summary>Registers what a scene holds: the action creates its root objects.</summary>
        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Removes every object and resets time, for a fresh boot in the same process.</summary>
        public static void Reset()
        {
            foreach (GameObject g in Live.Where(g => g.transform.parent is null).ToList()) DestroyNow(g);
            Live.Clear(); scripts.Clear(); colliders.Clear(); Animator.pending.Clear(); toDestroy.Clear(); toStart.Clear(); touching.Clear(); mouseOver.Clear();
            pendingScene = null; pendingAsync = null; fixedAccum = 0; ActiveScene = "";
            Time.Reset();
        }

        /// <summary>Loads the first scene at once, as the player does at launch.</summary>
        public static void Boot(string scene) => SwitchScene(scene);

        public static bool QuitRequested { get; internal set; }

        /// <summary>Set by the start: the values a blank placeholder of a game class gets that its prefab would have held.</summary>
        public static Action<Component> PrefabData;

        /// <summary>Set by the start: the components a GameObject prefab field's prefab holds (none: a blank sprite);
        /// for a component field, an empty list: its prefab holds nothing there.</summary>
        public static Func<FieldInfo, Type[]> PrefabHolds;

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb) scripts.Add(mb);
            else if (c is Collider2D col) colliders.Add(col);
        }

        internal static Camera MainCamera
        {
            get
            {
                if (mainCamera is null || mainCamera.destroyed || !mainCamera.isActiveAndEnabled || mainCamera.go.tagValue != "MainCamera")
                    mainCamera = Live.Where(g => g.activeInHierarchy && g.tagValue == "MainCamera").SelectMany(g => g.components).OfType<Camera>().FirstOrDefault(c => c.enabledValue);
                return mainCamera;
            }
        }

        internal static void Register(GameObject g)
        {
            Live.Add(g);
            building?.Add(g);
        }

        // ---------------------------------------------------------------- frame

        /// <summary>One frame: input, Start, FixedUpdate and triggers, Update, coroutines, LateUpdate, mouse, then
        /// destruction and a pending scene load.</summary>
        public static void Step()
        {
            Time.Advance();
            InputSystem.VirtualInput.BeginFrame();
            RunStarts();
            fixedAccum += Time.deltaTime;
            // Nothing caps how many catch-up steps one long frame runs here, unlike Unity, whose
            // Maximum Allowed Timestep limits them.
            while (fixedAccum >= FrameTime - 1e-6f)
            {
                fixedAccum -= FrameTime;
                foreach (MonoBehaviour mb in Running()) Send(mb, "FixedUpdate");
                Triggers();
            }
            RunStarts();
            foreach (MonoBehaviour mb in Running()) Send(mb, "Update");
            // Every coroutine resumes here, after Update, whatever it yielded; Unity resumes
            // WaitForFixedUpdate after FixedUpdate and WaitForEndOfFrame at the end of the frame.
            foreach (MonoBehaviour mb in Behaviours().Where(b => b.go.activeInHierarchy)) StepCoroutines(mb);
            Animator.FireEvents();
            foreach (MonoBehaviour mb in Running()) Send(mb, "LateUpdate");
            // Mouse messages come after LateUpdate here, where Unity sends its OnMouse events
            // before Update.
            Mouse();
            EndOfFrame();
        }

        static IEnumerable<MonoBehaviour> Behaviours() => scripts.Where(m => !m.destroyed && m.awoken).ToList();

        static List<MonoBehaviour> Running() => Behaviours().Where(m => m.started && m.isActiveAndEnabled).ToList();

        static void RunStarts()
        {
            foreach (MonoBehaviour mb in toStart.ToList())
            {
                if (mb.destroyed) { toStart.Remove(mb); continue; }
                if (!mb.isActiveAndEnabled) continue;
                toStart.Remove(mb);
                mb.started = true;
                Send(mb, "Start");
            }
        }

        static void EndOfFrame()
        {
            scripts.RemoveAll(m => m.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            while (toDestroy.Count > 0)
            {
                Object o = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (o is GameObject g) DestroyNow(g);
                else if (o is Component c && !c.destroyed) DestroyComponent(c);
                else o.destroyed = true;
            }
            if (pendingAsync != null)
            {
                if (pendingAsync.progress < 0.9f) pendingAsync.progress = 0.9f;
                else if (pendingAsync.allowSceneActivation)
                {
                    AsyncOperation op = pendingAsync;
                    pendingAsync = null;
                    SwitchScene(op.sceneName);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                SwitchScene(s);
            }
        }

        // ---------------------------------------------------------------- messages

        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            Type t = mb.GetType();
            if (!messages.TryGetValue((t, message), out MethodInfo m))
            {
                for (Type s = t; m == null && s != null && s.Assembly != stubs; s = s.BaseType)
                    m = s.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                if (m == null && t.Assembly == stubs)
                    m = t.GetMethod(message, All, null, args.Select(a => a.GetType()).ToArray(), null);
                messages[(t, message)] = m;
            }
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, args);
                if (r is IEnumerator e) StartCoroutine(mb, e, null);
            }
            catch (TargetInvocationException ex) { LogException(ex.InnerException); }
        }

        internal static void LogException(Exception ex)
        {
            string first = ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            // An exception is printed once per type and first stack line; Unity logs every
            // occurrence.
            if (reported.Add(ex.GetType().Name + first))
                Console.Error.WriteLine($"{ex.GetType().Name}: {ex.Message}\n  {first}");
        }

        internal static void Awaken(Component c)
        {
            (c as IEngineAwake)?.Awake();
            if (!(c is MonoBehaviour mb) || mb.awoken) return;
            mb.awoken = true;
            Send(mb, "Awake");
            if (!mb.destroyed && mb.enabledValue && mb.go.activeInHierarchy) Send(mb, "OnEnable");
            toStart.Add(mb);
        }

        /// <summary>Whether g is on or under an object other than owner that holds a component of that kind.</summary>
        static bool Sibling(GameObject g, GameObject owner, Type kind)
        {
            for (Transform p = g.transform; p != null && p.gameObject != owner; p = p.parent)
                if (p.gameObject.components.Any(c => c.GetType() == kind)) return true;
            return false;
        }

        static IEnumerable<GameObject> Hierarchy(GameObject g) =>
            new[] { g }.Concat(g.transform.children.ToList().SelectMany(t => Hierarchy(t.gameObject)));

        internal static void ActiveChanged(GameObject g, bool wasActive)
        {
            if (Building || g.activeInHierarchy == wasActive) return;
            bool now = !wasActive;
            foreach (GameObject h in Hierarchy(g).ToList())
            {
                if (h != g && !h.activeSelfValue) continue;
                foreach (MonoBehaviour mb in h.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed) continue;
                    if (now)
                    {
                        if (!mb.awoken) Awaken(mb);
                        else if (mb.enabledValue) Send(mb, "OnEnable");
                    }
                    else if (mb.awoken)
                    {
                        if (mb.enabledValue) Send(mb, "OnDisable");
                        mb.coroutines.Clear();
                    }
                }
            }
        }

        // ---------------------------------------------------------------- destruction

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (!(obj is GameObject) && !(obj is Component)) { obj.destroyed = true; return; }
            if (!toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        /// <summary>A script's last messages, then the component counts as destroyed.</summary>
        static void Teardown(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.isActiveAndEnabled) Send(mb, "OnDisable");
                Send(mb, "OnDestroy");
                mb.coroutines.Clear();
            }
            c.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            Teardown(c);
            c.go.components.Remove(c);
        }

        static void DestroyNow(GameObject g)
        {
            if (g.destroyed) return;
            foreach (GameObject h in Hierarchy(g).ToList())
            {
                foreach (Component c in h.components.ToList()) Teardown(c);
                h.destroyed = true;
                Live.Remove(h);
            }
            g.transform.parent?.children.Remove(g.transform);
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string name)
        {
            var c = new Coroutine { root = routine, methodName = name };
            c.stack.Push(routine);
            mb.coroutines.Add(c);
            Advance(mb, c);
            return c;
        }

        static void StepCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in mb.coroutines.ToList())
            {
                if (c.done) continue;
                if (c.waitFor is AsyncOperation op && !op.isDone) continue;
                if (c.waitFor is Coroutine other && !other.done) continue;
                Advance(mb, c);
            }
            mb.coroutines.RemoveAll(c => c.done);
        }

        static void Advance(MonoBehaviour mb, Coroutine c)
        {
            c.waitFor = null;
            try
            {
                while (!c.done && c.stack.Count > 0)
                {
                    IEnumerator top = c.stack.Peek();
                    if (!top.MoveNext()) { c.stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { c.stack.Push(nested); continue; }
                    c.waitFor = top.Current;
                    return;
                }
            }
            catch (Exception ex) { LogException(ex); }
            c.done = true;
        }

        // ---------------------------------------------------------------- scenes

        static bool Known(string name)
        {
            if (scenes.ContainsKey(name)) return true;
            Console.Error.WriteLine($"Scene '{name}' couldn't be loaded: the start registers no scene by that name.");
            return false;
        }

        internal static void LoadScene(string name)
        {
            if (Known(name)) pendingScene = name;
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            var op = new AsyncOperation { sceneName = name };
            if (Known(name)) pendingAsync = op;
            return op;
        }

        static bool Persistent(GameObject g)
        {
            GameObject root = g.transform.Root.gameObject;
            if (root.persistent) return true;
            GameObject owner = root.placeholderOwner;
            return owner != null && !owner.destroyed && owner != root && Persistent(owner);
        }

        static void SwitchScene(string name)
        {
            foreach (GameObject g in Live.Where(g => g.transform.parent is null && !Persistent(g)).ToList()) DestroyNow(g);
            touching.Clear();
            ActiveScene = name;
            int first = Live.Count;
            building = new List<GameObject>();
            try { scenes[name](); }
            catch (Exception ex) { LogException(ex); }
            List<GameObject> built = building;
            building = null;
            Fill(built);
            foreach (GameObject g in Live.Skip(first).Where(g => g.activeInHierarchy).ToList())
                foreach (Component c in g.components.ToList()) Awaken(c);
        }

        // ---------------------------------------------------------------- unassigned references

        static FieldInfo filling;
        static object fillingTarget;
        static readonly List<Component> made = new List<Component>();

        static void Fill(List<GameObject> built)
        {
            var shared = new Dictionary<Type, Component>();
            var queue = new Queue<(object, GameObject, int)>();
            foreach (GameObject g in built.ToList())
                foreach (Component c in g.components.Where(c => c.GetType().Assembly != stubs).ToList())
                    queue.Enqueue((c, g, 0));
            while (queue.Count > 0)
            {
                var (target, owner, depth) = queue.Dequeue();
                if (target is Component)
                    foreach (Type t in Fetched(target.GetType()))
                        if (!owner.components.Any(c => t.IsInstanceOfType(c))) owner.AddInternal((Component)Activator.CreateInstance(Concrete(t), true));
                var used = new HashSet<Component>();
                foreach (FieldInfo f in Serialized(target.GetType()))
                {
                    object v = f.GetValue(target);
                    // A list the inspector hides, or that the game's code fills (F.Add), holds no authored entries: it
                    // starts empty, as Unity deserializes it.
                    (filling, fillingTarget) = (f, target);
                    object filled = !(f.IsDefined(typeof(HideInInspector)) || Added(f)) || !(f.FieldType.IsArray || typeof(IList).IsAssignableFrom(f.FieldType))
                        ? FillValue(f.FieldType, v, f.Name, owner, depth, shared, used, queue)
                        : v ?? (f.FieldType.IsArray ? Array.CreateInstance(f.FieldType.GetElementType(), 0) : Activator.CreateInstance(f.FieldType));
                    if (!ReferenceEquals(filled, v)) f.SetValue(target, filled);
                }
            }
            foreach (Component c in made) PrefabData?.Invoke(c);
            made.Clear();
        }

        internal static IEnumerable<FieldInfo> Serialized(Type t)
        {
            for (Type s = t; s != null && s.Assembly != stubs && s != typeof(object); s = s.BaseType)
                foreach (FieldInfo f in s.GetFields(All | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized && !f.Name.StartsWith("<"))
                        yield return f;
        }

        static object FillValue(Type t, object v, string name, GameObject owner, int depth, Dictionary<Type, Component> shared,
            HashSet<Component> used, Queue<(object, GameObject, int)> queue)
        {
            if (t == typeof(string)) return v ?? "";
            if (typeof(Object).IsAssignableFrom(t))
                return v is Object o && !o.destroyed ? v : Resolve(t, name, owner, depth, shared, used, queue);
            if (t.IsArray && t.GetArrayRank() == 1)
            {
                var a = (Array)v;
                // A prefab's piece of its own kind holds no pieces of its own.
                if (owner.isPlaceholder && owner.transform.parent != null && t.GetElementType().IsAssignableFrom(filling.DeclaringType))
                    return a ?? Array.CreateInstance(t.GetElementType(), 0);
                // An empty array gets Length elements, each filled below, where Unity deserializes
                // an unassigned array as empty.
                if (a == null || a.Length == 0) a = Array.CreateInstance(t.GetElementType(), Length(filling));
                for (int i = 0; i < a.Length; i++)
                    a.SetValue(FillValue(t.GetElementType(), a.GetValue(i), name + i, owner, depth, shared, null, queue), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)(v ?? Activator.CreateInstance(t));
                Type e = t.GetGenericArguments()[0];
                // An empty or missing list gets ten default entries, each then filled, where Unity
                // deserializes an unassigned list as empty.
                if (l.Count == 0) for (int i = 0; i < 10; i++) l.Add(e.IsValueType ? Activator.CreateInstance(e) : null);
                for (int i = 0; i < l.Count; i++) l[i] = FillValue(e, l[i], name + i, owner, depth, shared, null, queue);
                return l;
            }
            if (v == null && t.IsClass && t.IsDefined(typeof(SerializableAttribute)) && (GameType(t) || t.Assembly == stubs)
                && t.GetConstructor(Type.EmptyTypes) != null && depth < 3)
            {
                v = Activator.CreateInstance(t);
                if (GameType(t)) queue.Enqueue((v, owner, depth + 1));
            }
            return v;
        }

        static Object Resolve(Type t, string name, GameObject owner, int depth, Dictionary<Type, Component> shared,
            HashSet<Component> used, Queue<(object, GameObject, int)> queue)
        {
            if (t == typeof(GameObject))
            {
                GameObject blank = Placeholder(name, owner);
                blank.AddInternal(new SpriteRenderer());
                if (IsPart(owner, name)) Attach(blank, owner);
                foreach (Type held in PrefabHolds?.Invoke(filling) ?? Type.EmptyTypes)
                {
                    Component comp = blank.AddInternal((Component)Activator.CreateInstance(held, true));
                    made.Add(comp);
                    queue.Enqueue((comp, blank, depth + 1));
                }
                return blank;
            }
            if (t == typeof(Transform))
            {
                var p = new GameObject(name);
                p.transform.SetParent(owner.transform, false);
                return p.transform;
            }
            if (typeof(Component).IsAssignableFrom(t))
            {
                // Array elements (used == null) each get their own child, never the owner's component.
                Component own = used == null ? null : owner.components.FirstOrDefault(c => t.IsInstanceOfType(c) && !(c is Transform) && !used.Contains(c));
                if (own != null) { used?.Add(own); return own; }
                if (t == typeof(Camera) && Camera.main != null) return Camera.main;
                Type concrete = Concrete(t);
                if (concrete == null) return null;
                // A script's collider, body or animator acts for its own object (its triggers and animation events
                // reach the script): it is on that object.
                if (used != null && (typeof(Collider2D).IsAssignableFrom(concrete) || concrete == typeof(Rigidbody2D) || concrete == typeof(Animator)))
                {
                    Component physics = owner.AddInternal((Component)Activator.CreateInstance(concrete, true));
                    used.Add(physics);
                    return physics;
                }
                if (concrete.Assembly == stubs)
                {
                    var holder = new GameObject(name);
                    holder.transform.SetParent(owner.transform, false);
                    Component added = holder.AddInternal((Component)Activator.CreateInstance(concrete, true));
                    used?.Add(added);
                    return added;
                }
                bool part = IsPart(owner, name);
                // A single reference in a prefab to its own root or parts points at them (and so inside each copy), but not
                // at the parts of another of the same kind (each shark has its own bubble); array elements each get their own
                // placeholder; else a single reference gets the scene's object of that type.
                Component found = used == null ? null : (part ? Hierarchy(owner.transform.Root.gameObject).Where(g => !Sibling(g, owner, fillingTarget.GetType()))
                    .SelectMany(g => g.components).FirstOrDefault(c => t.IsInstanceOfType(c)) : null)
                    ?? Live.Where(g => !g.destroyed && !g.isPlaceholder).SelectMany(g => g.components).FirstOrDefault(c => t.IsInstanceOfType(c));
                if (found != null) return found;
                // A prefab can't point outside itself: a reference the start says its prefab holds nothing for stays empty.
                if (used != null && PrefabHolds?.Invoke(filling) is Type[] none && none.Length == 0) return null;
                if (used != null && !part && shared.TryGetValue(t, out Component s)) return s;
                if (depth >= 3) return null;
                GameObject ph = Placeholder(name, owner);
                if (part) Attach(ph, owner);
                Component comp = ph.AddInternal((Component)Activator.CreateInstance(concrete, true));
                if (!Fetched(concrete).Any(f => typeof(Collider2D).IsAssignableFrom(f))) ph.AddInternal(new CircleCollider2D());
                made.Add(comp);
                if (used != null && !part) shared[t] = comp;
                queue.Enqueue((comp, ph, part && used != null ? depth : depth + 1));
                return comp;
            }
            if (t.IsAbstract || t.GetConstructor(All, null, Type.EmptyTypes, null) == null) return null;
            var asset = (Object)Activator.CreateInstance(t, true);
            asset.name = name;
            // The game names its music itself (ost..., a playlist song's song and songIntro): a blank track lasts 60 s,
            // longer than the samurai's music-timed schedules (to 52.25 s); other blank clips last 1 s.
            if (asset is AudioClip clip && (name.StartsWith("ost") || name.StartsWith("song"))) clip.clipLength = 60f;
            if (t.Assembly != stubs && depth < 3) queue.Enqueue((asset, owner, depth + 1));
            return asset;
        }

        static bool GameType(Type t) => t.Assembly != stubs && !t.Assembly.GetName().Name.StartsWith("System") && t.Assembly != typeof(object).Assembly;

        /// <summary>In a placeholder prefab, what a reference not named as a prefab (Pre...) points at is a part of it.</summary>
        static bool IsPart(GameObject owner, string name) =>
            owner.isPlaceholder && !name.StartsWith("Pre", StringComparison.OrdinalIgnoreCase) && Depth(owner.transform) < 4;

        static int Depth(Transform t) => t.parent is null ? 0 : 1 + Depth(t.parent);

        /// <summary>A prefab's part is an active child of it, that Instantiate copies along (references to it and from it
        /// follow the copy).</summary>
        static void Attach(GameObject part, GameObject owner)
        {
            part.transform.SetParentRaw(owner.transform);
            part.activeSelfValue = !Activated(filling);
        }

        static HashSet<FieldInfo> activated;
        static Dictionary<FieldInfo, int> indexed;
        static HashSet<FieldInfo> added;

        /// <summary>Whether the game's code switches on what the field points at (F.SetActive(true),
        /// F.gameObject.SetActive(true), or that of an element of the array or list F last read, directly or through a field
        /// set from it), read from its IL: such a part is held switched off in its prefab.</summary>
        static bool Activated(FieldInfo field)
        {
            ReadIL(field.DeclaringType.Assembly);
            return activated.Contains(field);
        }

        static bool Added(FieldInfo field)
        {
            ReadIL(field.DeclaringType.Assembly);
            return added.Contains(field);
        }

        /// <summary>How many elements an array of parts holds: one past the highest constant index the game's code
        /// reads it at (F[2]), where it does; else ten.</summary>
        static int Length(FieldInfo field)
        {
            ReadIL(field.DeclaringType.Assembly);
            return typeof(Component).IsAssignableFrom(field.FieldType.GetElementType()) && indexed.TryGetValue(field, out int n) ? n : 10;
        }

        static void ReadIL(Assembly game)
        {
            if (activated != null) return;
            activated = new HashSet<FieldInfo>();
            added = new HashSet<FieldInfo>();
            indexed = new Dictionary<FieldInfo, int>();
            var elementOf = new Dictionary<FieldInfo, FieldInfo>();
            foreach (Type t in game.GetTypes())
                foreach (MethodBase m in t.GetMethods(All | BindingFlags.Static | BindingFlags.DeclaredOnly))
                {
                    byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                    FieldInfo list = null;
                    for (int i = 0; il != null && i + 10 < il.Length; i++)
                    {
                        // An element taken by ldloc.0-3, ldloc.s N, ldelem.ref or list[i]
                        int local = il[i] >= 0x06 && il[i] <= 0x09 || il[i] == 0x9A ? 1 : il[i] == 0x11 ? 2
                            : il[i] == 0x6F && Callee(t, il, i)?.Name == "get_Item" ? 5 : 0;
                        if (local > 0 && list != null && SwitchedOn(t, il, i + local)) activated.Add(list);
                        // stfld G of such an element: switching G on switches on an element of the list
                        if (il[i] == 0x7D && list != null && (il[i - 1] == 0x9A || i > 5 && il[i - 5] == 0x6F && Callee(t, il, i - 5)?.Name == "get_Item"))
                            try { elementOf[t.Module.ResolveField(BitConverter.ToInt32(il, i + 1))] = list; }
                            catch (Exception) { }
                        if (il[i] != 0x7B) continue;
                        FieldInfo f;
                        try { f = t.Module.ResolveField(BitConverter.ToInt32(il, i + 1)); }
                        catch (Exception) { continue; }
                        if (f.FieldType.IsArray || typeof(IList).IsAssignableFrom(f.FieldType)) list = f;
                        else if (SwitchedOn(t, il, i + 5)) activated.Add(f);
                        for (int j = i + 5; j < i + 16 && j + 5 < il.Length && !f.FieldType.IsArray && list == f; j++)
                            if (il[j] == 0x6F && Callee(t, il, j) is MethodBase add && add.Name == "Add" && add.DeclaringType == f.FieldType) added.Add(f);
                        // ldc.i4.0-8 or ldc.i4.s N, then ldelem/ldelema
                        int at = il[i + 5] == 0x1F ? i + 7 : i + 6, n = il[i + 5] == 0x1F ? (sbyte)il[i + 6] : il[i + 5] - 0x16;
                        if (f.FieldType.IsArray && (il[i + 5] == 0x1F || il[i + 5] >= 0x16 && il[i + 5] <= 0x1E) && il[at] >= 0x8F && il[at] <= 0xA3)
                            indexed[f] = Math.Max(n + 1, indexed.GetValueOrDefault(f));
                    }
                }
            foreach (var alias in elementOf.Where(a => activated.Contains(a.Key))) activated.Add(alias.Value);
        }

        /// <summary>At j: [.gameObject] .SetActive(true).</summary>
        static bool SwitchedOn(Type t, byte[] il, int j)
        {
            if (j + 5 < il.Length && (il[j] == 0x6F || il[j] == 0x28) && Callee(t, il, j)?.Name == "get_gameObject") j += 5;
            return j + 5 < il.Length && il[j] == 0x17 && il[j + 1] == 0x6F && Callee(t, il, j + 1)?.Name == "SetActive";
        }

        static MethodBase Callee(Type t, byte[] il, int at)
        {
            try { return t.Module.ResolveMethod(BitConverter.ToInt32(il, at + 1)); }
            catch (Exception) { return null; }
        }

        static GameObject Placeholder(string name, GameObject owner)
        {
            var g = new GameObject(name) { isPlaceholder = true, placeholderOwner = owner.transform.Root.gameObject };
            g.activeSelfValue = false;
            return g;
        }

        static Type Concrete(Type t)
        {
            if (!t.IsAbstract) return t;
            return t.Assembly.GetTypes().FirstOrDefault(x => t.IsAssignableFrom(x) && !x.IsAbstract && x.GetConstructor(All, null, Type.EmptyTypes, null) != null);
        }

        static readonly Dictionary<Type, List<Type>> fetched = new Dictionary<Type, List<Type>>();

        /// <summary>The engine components a script's own code asks its object for (GetComponent/TryGetComponent), read
        /// from its IL: a prefab or scene object would have held them.</summary>
        static List<Type> Fetched(Type type)
        {
            if (fetched.TryGetValue(type, out List<Type> list)) return list;
            list = new List<Type>();
            for (Type s = type; s != null && s.Assembly != stubs; s = s.BaseType)
                foreach (Type t in new[] { s }.Concat(s.GetNestedTypes(BindingFlags.NonPublic)))
                    foreach (MethodBase m in t.GetMethods(All | BindingFlags.DeclaredOnly))
                    {
                        byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                        for (int i = 0; il != null && i + 4 < il.Length; i++)
                        {
                            if (il[i] != 0x28 && il[i] != 0x6F) continue;
                            MethodBase callee = Callee(t, il, i);
                            if (callee != null && callee.IsGenericMethod && (callee.Name == "GetComponent" || callee.Name == "TryGetComponent"))
                            {
                                Type c = callee.GetGenericArguments()[0];
                                if (c.Assembly == stubs && typeof(Component).IsAssignableFrom(c) && c != typeof(Transform) && !list.Contains(c)) list.Add(c);
                            }
                        }
                    }
            fetched[type] = list;
            return list;
        }

        // ---------------------------------------------------------------- Instantiate

        internal static T Clone<T>(T original, Action<Transform, Transform> place) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                // An asset is copied by MemberwiseClone, so the copy shares its lists and nested
                // objects with the original, where Unity's Instantiate gives the copy its own copy
                // of the serialized data.
                var copy = (T)ShallowCopy(original);
                copy.destroyed = false;
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(src, null, map);
            root.transform.localPos = src.transform.position;
            root.transform.localRot = src.transform.rotation;
            root.transform.localScl = src.transform.LossyScale;
            // A copy of an inactive placeholder starts active, while a Unity copy keeps its
            // source's activeSelf.
            if (src.isPlaceholder) root.activeSelfValue = true;
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && c.GetType().Assembly != stubs)
                    foreach (FieldInfo f in Serialized(c.GetType()))
                        f.SetValue(pair.Value, Remap(f.GetValue(c), map));
            place(root.transform, src.transform);
            if (!Building && root.activeInHierarchy)
                foreach (GameObject g in Hierarchy(root).Where(g => g.activeInHierarchy).ToList())
                    foreach (Component c in g.components.ToList()) Awaken(c);
            return (T)map[original];
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", All);
        static object ShallowCopy(object o) => memberwiseClone.Invoke(o, null);

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            // Only the root gets (Clone), and never twice; Unity appends it to the root on every
            // Instantiate, so a copy of a copy ends in (Clone)(Clone).
            var g = new GameObject(src.name.EndsWith("(Clone)") || parent != null ? src.name : src.name + "(Clone)")
            {
                activeSelfValue = src.activeSelfValue, tagValue = src.tagValue,
            };
            map[src] = g;
            Transform t = g.transform, st = src.transform;
            map[st] = t;
            t.localPos = st.localPos; t.localRot = st.localRot; t.localScl = st.localScl;
            if (parent != null) { t.SetParentRaw(parent); }
            foreach (Component c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                Component n;
                if (c.GetType().Assembly == stubs)
                {
                    n = (Component)ShallowCopy(c);
                    (n as IClonedState)?.Cloned();
                }
                else n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (n is Behaviour b) b.enabledValue = ((Behaviour)c).enabledValue;
                if (n is MonoBehaviour mb) { mb.awoken = mb.started = false; mb.coroutines = new List<Coroutine>(); }
                n.destroyed = false;
                g.AddInternal(n);
                map[c] = n;
            }
            foreach (Transform ch in st.children.ToList()) CopyTree(ch.gameObject, t, map);
            return g;
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : v;
            if (v is Array a && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                var copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            if (v is IList l && v.GetType().IsGenericType && typeof(Object).IsAssignableFrom(v.GetType().GetGenericArguments()[0]))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) copy.Add(Remap(e, map));
                return copy;
            }
            if (v is Array arr) return arr.Clone();
            if (v is IList list && v.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(e);
                return copy;
            }
            // A serializable class value is shallow-copied, and the list copies above keep the
            // same elements, so nested lists and objects stay shared between original and copy,
            // unlike Unity's Instantiate.
            if (v != null && GameType(v.GetType()) && v.GetType().IsClass) return ShallowCopy(v);
            return v;
        }

        // ---------------------------------------------------------------- triggers and mouse

        internal static IEnumerable<Collider2D> Colliders() => colliders.Where(c => c.enabledValue && !c.destroyed && c.go.activeInHierarchy);

        static void Triggers()
        {
            var cols = Colliders().Select(c => (c, shape: c.World())).OrderBy(x => x.shape.c.x - x.shape.h.x).ToList();
            var now = new Dictionary<(Collider2D, Collider2D), bool>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var (a, sa) = cols[i];
                    var (b, sb) = cols[j];
                    if (sb.c.x - sb.h.x > sa.c.x + sa.h.x) break;
                    // Any overlapping pair on two different objects gets trigger messages, whether
                    // or not either collider is a trigger or has a Rigidbody2D, which Unity
                    // requires.
                    if (a.go == b.go || !Collider2D.Overlap(sa, sb)) continue;
                    now[(a, b)] = true;
                }
            foreach (var pair in now.Keys)
            {
                string msg = touching.ContainsKey(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                Notify(pair.Item1, pair.Item2, msg);
            }
            // Pairs that stop overlapping just drop out of touching: no OnTriggerExit2D is sent,
            // unlike Unity, and no OnCollision messages are sent at all.
            touching.Clear();
            foreach (var p in now.Keys) touching[p] = true;
        }

        static void Notify(Collider2D a, Collider2D b, string msg)
        {
            foreach (MonoBehaviour mb in a.go.components.OfType<MonoBehaviour>().Where(m => m.awoken && !m.destroyed).ToList())
                if (!b.destroyed) Send(mb, msg, b);
            foreach (MonoBehaviour mb in b.go.components.OfType<MonoBehaviour>().Where(m => m.awoken && !m.destroyed).ToList())
                if (!a.destroyed) Send(mb, msg, a);
        }

        static void Mouse()
        {
            Camera cam = Camera.main;
            var mouse = InputSystem.Mouse.current;
            if (cam == null || mouse == null) return;
            Vector2 p = cam.ScreenToWorldPoint(mouse.position.ReadValue());
            var over = new HashSet<GameObject>(Colliders().Where(c => c.Contains(p)).Select(c => c.go));
            foreach (GameObject g in over)
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().Where(m => m.awoken && m.isActiveAndEnabled).ToList())
                {
                    if (!mouseOver.Contains(g)) Send(mb, "OnMouseEnter");
                    Send(mb, "OnMouseOver");
                }
            foreach (GameObject g in mouseOver.Where(g => !over.Contains(g) && !g.destroyed))
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().Where(m => m.awoken && !m.destroyed).ToList())
                    Send(mb, "OnMouseExit");
            mouseOver.Clear();
            mouseOver.UnionWith(over);
        }
    }

    /// <summary>Engine components that keep time-based state restart it when copied by Instantiate.</summary>
    internal interface IClonedState
    {
        void Cloned();
    }

    /// <summary>Engine components that act when their object first becomes active (a video's play on awake).</summary>
    internal interface IEngineAwake
    {
        void Awake();
    }
}
