// Stand-in engine behind the Unity stand-in (namespace Stubs): the player loop, scene builders, prefabs,
// loop contexts and the Inspector, for the start and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Stubs
{
    // 0 = shared, 1 = server, 2 = client.
    public static class LoopContext
    {
        public static int Current;
    }

    public static class Engine
    {
        // Per-frame hooks, run in context 0: OnFrameStart before Start/Update, OnTimers after Invoke,
        // OnPhysics after OnTimers and before LateUpdate. OnReset at the end of Reset.
        public static event Action OnFrameStart, OnTimers, OnPhysics, OnReset;

        internal static readonly List<GameObject> objects = new List<GameObject>(), assets = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        static readonly List<Invocation> _invokes = new List<Invocation>();
        static readonly List<(Object obj, double at)> _destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();
        internal static Scene active = new Scene(1, ""), ddol = new Scene(-1, "DontDestroyOnLoad");
        internal static long frame;
        internal static bool building;
        /// <summary>
        /// Time here is the frame count at a fixed 30 frames per second, not measured time as in
        /// Unity, so frame 45 always reads as 1.5 seconds whatever the wall clock did.
        /// </summary>
        internal static double Now => frame / 30.0;

        class Invocation
        {
            public MonoBehaviour mb;
            public string name;
            public double at;
            public float rate;
            public bool gone;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static GameObject Prefab(string name)
        {
            var g = new GameObject(name);
            MakeAsset(g);
            return g;
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>
        /// Seconds become whole frames: Wait(0.1f) steps 3 frames, and a time under one sixtieth of
        /// a second rounds to no frames at all.
        /// </summary>
        public static void Wait(float seconds) => Step((int)Math.Round(seconds * 30));

        // Drops every object (no callbacks), coroutine, invoke, pending destroy and scene; time back to 0.
        public static void Reset()
        {
            foreach (GameObject g in objects.Concat(assets))
            {
                g.destroyed = true;
                foreach (Component c in g.comps) c.destroyed = true;
            }
            objects.Clear();
            assets.Clear();
            behaviours.Clear();
            _coroutines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            frame = 0;
            building = false;
            LoopContext.Current = 0;
            SceneManager.Reset();
            Hook(OnReset);
        }

        static void Frame()
        {
            frame++;
            Hook(OnFrameStart);
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && b.started) Call(b, "Update");
            foreach (Coroutine c in _coroutines.ToArray())
                if (!c.done && Ready(c)) Run(c.owner.gameObject.loopContext, () => Advance(c));
            _coroutines.RemoveAll(c => c.done);
            foreach (Invocation i in _invokes.ToArray())
            {
                if (i.gone || i.mb.destroyed) { i.gone = true; continue; }
                if (Now < i.at - 1e-6) continue;
                i.at += i.rate;
                Call(i.mb, i.name);
            }
            _invokes.RemoveAll(i => i.gone);
            Hook(OnTimers);
            // Physics runs once per frame here, after Update and the coroutines, and no
            // FixedUpdate message is sent; Unity steps physics and FixedUpdate at a fixed rate
            // before Update.
            Hook(OnPhysics);
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.live && b.started) Call(b, "LateUpdate");
            int k;
            while ((k = _destroys.FindIndex(d => Now >= d.at - 1e-6)) >= 0)
            {
                Object o = _destroys[k].obj;
                _destroys.RemoveAt(k);
                DestroyNow(o);
            }
            SceneManager.EndOfFrame();
        }

        // Runs a scene builder with callbacks held back, then Awake/OnEnable in creation order.
        internal static void Build(Action build)
        {
            int prev = LoopContext.Current;
            LoopContext.Current = 0;
            building = true;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = false; LoopContext.Current = prev; }
            foreach (GameObject g in objects.ToArray()) Refresh(g, false);
        }

        // Brings the components of g (and its descendants if deep) to the state its activity asks for.
        internal static void Refresh(GameObject g, bool deep)
        {
            // While a scene builder runs, nothing is awoken or enabled, so an AddComponent inside
            // it gets Awake only when Build ends; Unity's AddComponent calls Awake at once on an
            // active object.
            if (building || g.asset || g.destroyed || g.dying) return;
            foreach (Component c in g.comps.ToArray())
                if (c is MonoBehaviour mb) RefreshMb(mb, g.activeInHierarchy);
            if (deep)
                foreach (Transform t in g.transform.children.ToArray()) Refresh(t.gameObject, true);
        }

        internal static void RefreshMb(MonoBehaviour mb, bool act)
        {
            if (building || mb.destroyed || mb.dying || mb.gameObject.asset) return;
            if (act && !mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
                if (mb.destroyed) return;
                act = mb.gameObject.activeInHierarchy;
            }
            bool want = act && mb._enabled;
            if (want != mb.live)
            {
                mb.live = want;
                Call(mb, want ? "OnEnable" : "OnDisable");
            }
            if (!act) StopCoroutines(mb);
        }

        internal static Component Attach(GameObject g, Type type)
        {
            bool isTransform = typeof(Transform).IsAssignableFrom(type);
            if (isTransform && g.transform.GetType() == type) return g.transform;
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = g;
            if (isTransform)
            {
                // A RectTransform takes the place of the Transform, keeping pose, parent and children.
                Transform t = (Transform)c, old = g.transform;
                t.localPosition = old.localPosition;
                t.localRotation = old.localRotation;
                t.localScale = old.localScale;
                t.children = old.children;
                foreach (Transform ch in t.children) ch._parent = t;
                t._parent = old._parent;
                if (t._parent != null) t._parent.children[t._parent.children.IndexOf(old)] = t;
                g.comps[0] = t;
                return t;
            }
            g.comps.Add(c);
            if (c is MonoBehaviour mb && !g.asset) behaviours.Add(mb);
            return c;
        }

        internal static void MakeAsset(GameObject g)
        {
            foreach (GameObject x in g.Walk(true))
            {
                x.asset = true;
                objects.Remove(x);
                assets.Add(x);
                foreach (Component c in x.comps)
                    if (c is MonoBehaviour mb) behaviours.Remove(mb);
            }
        }

        internal static List<Object> Find(Type type, bool includeInactive)
        {
            var r = new List<Object>();
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject g = objects[i];
                if (g.destroyed || !includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) r.Add(g);
                foreach (Component c in g.comps)
                    if (type.IsInstanceOfType(c)) r.Add(c);
            }
            return r;
        }

        internal static void Destroy(Object obj, float t)
        {
            if (!(obj is null)) _destroys.Add((obj, Now + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed || obj.dying) return;
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
            if (obj is Component c)
            {
                if (c is MonoBehaviour m) Kill(new List<MonoBehaviour> { m });
                c.gameObject.comps.Remove(c);
                c.destroyed = true;
                behaviours.Remove(c as MonoBehaviour);
                return;
            }
            if (!(obj is GameObject g)) { obj.destroyed = true; return; }
            List<GameObject> tree = g.Walk(true);
            foreach (GameObject x in tree) x.dying = true;
            Kill(tree.SelectMany(x => x.comps).OfType<MonoBehaviour>().ToList());
            g.transform.Link(null);
            foreach (GameObject x in tree)
            {
                x.destroyed = true;
                foreach (Component k in x.comps) k.destroyed = true;
            }
            objects.RemoveAll(x => x.destroyed);
            assets.RemoveAll(x => x.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }

        static void Kill(List<MonoBehaviour> mbs)
        {
            foreach (MonoBehaviour mb in mbs)
            {
                mb.dying = true;
                if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
            }
            foreach (MonoBehaviour mb in mbs)
                if (mb.awoken) Call(mb, "OnDestroy");
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb };
            c.stack.Push(routine);
            _coroutines.Add(c);
            // The first step runs at once (in the object's context, as every step).
            Run(mb.gameObject.loopContext, () => Advance(c));
            return c;
        }

        static bool Ready(Coroutine c)
        {
            if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; return false; }
            if (frame <= c.last) return false;
            return c.wait switch
            {
                WaitForSeconds _ => Now >= c.at - 1e-6,
                Coroutine o => o.done,
                AsyncOperation op => op.isDone,
                _ => true,
            };
        }

        static void Advance(Coroutine c)
        {
            c.last = frame;
            try
            {
                while (c.stack.Count > 0)
                {
                    IEnumerator e = c.stack.Peek();
                    if (!e.MoveNext()) { c.stack.Pop(); continue; }
                    if (e.Current is IEnumerator n) { c.stack.Push(n); continue; }
                    c.wait = e.Current;
                    if (c.wait is WaitForSeconds w) c.at = Now + w.seconds;
                    return;
                }
            }
            catch { c.done = true; throw; }
            c.done = true;
        }

        static void StopCoroutines(MonoBehaviour mb)
        {
            foreach (Coroutine c in _coroutines)
                if (ReferenceEquals(c.owner, mb)) c.done = true;
        }

        internal static void AddInvoke(MonoBehaviour mb, string name, float time, float rate) =>
            _invokes.Add(new Invocation { mb = mb, name = name, at = Now + time, rate = rate });

        internal static void CancelInvoke(MonoBehaviour mb, string name)
        {
            foreach (Invocation i in _invokes)
                if (ReferenceEquals(i.mb, mb) && i.name == name) i.gone = true;
        }

        // Calls a Unity message (any visibility, most derived declaration, virtual dispatch) in the object's loop
        // context: parameterless, or taking arg when one is given.
        internal static void Call(MonoBehaviour mb, string message, object arg = null)
        {
            if (!_methods.TryGetValue((mb.GetType(), message), out MethodInfo m))
            {
                Type[] parameters = arg == null ? Type.EmptyTypes : new[] { arg.GetType() };
                for (Type t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                        BindingFlags.DeclaredOnly, null, parameters, null);
                _methods[(mb.GetType(), message)] = m;
            }
            // A message that returns IEnumerator, such as a coroutine Start, only has its
            // enumerator created and dropped here, so its body never runs; Unity starts it as a
            // coroutine.
            if (m != null) Run(mb.gameObject.loopContext, () => m.Invoke(mb, arg == null ? null : new[] { arg }));
        }

        // Calls a message on each MonoBehaviour of an object, as SendMessage does.
        internal static void Send(GameObject target, string message, object arg = null)
        {
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
                if (mb != null) Call(mb, message, arg);
        }

        // Runs a callback in a loop context; an exception is logged and the loop goes on, as in Unity.
        internal static void Run(int context, Action action)
        {
            int prev = LoopContext.Current;
            LoopContext.Current = context;
            try { action(); }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t && t.InnerException != null ? t.InnerException : e); }
            finally { LoopContext.Current = prev; }
        }

        // Raises each handler of an event in context 0.
        internal static void Hook(Delegate d, params object[] args)
        {
            if (d != null)
                foreach (Delegate h in d.GetInvocationList()) Run(0, () => h.DynamicInvoke(args));
        }
    }

    // Sets and reads fields as the Unity Inspector does: by name, public or not, searching base classes,
    // `[field: SerializeField]` auto-properties by their property name.
    public static class Inspector
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static FieldInfo Field(object target, string member)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(member, All) ?? t.GetField("<" + member + ">k__BackingField", All);
                if (f != null) return f;
            }
            throw new MissingFieldException(target.GetType().FullName, member);
        }

        public static void Set(object target, string member, object value)
        {
            FieldInfo f = Field(target, member);
            Type ft = f.FieldType;
            if (value is GameObject g && typeof(Component).IsAssignableFrom(ft)) value = g.GetComponent(ft);
            else if (value != null && !ft.IsInstanceOfType(value))
                value = ft.IsEnum ? Enum.ToObject(ft, value) : Convert.ChangeType(value, ft);
            f.SetValue(target, value);
        }

        public static object Get(object target, string member) => Field(target, member).GetValue(target);
    }
}
