// Stand-in for the Unity engine (headless): the player loop that runs the game's scripts frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Video;

namespace UnityEngine.Headless
{
    /// <summary>
    /// The engine's player loop: boots the game assembly's [RuntimeInitializeOnLoadMethod] methods in
    /// Unity's order, then runs frames: input, fixed steps with physics, Update, invokes, coroutines,
    /// the clocks and filters of audio, particles and video, LateUpdate, the cameras' image effects,
    /// OnGUI, end-of-frame coroutines and destroys.
    /// </summary>
    public static class Host
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly List<GameObject> All = new List<GameObject>();
        static readonly List<Behaviour> _behaviours = new List<Behaviour>();
        static readonly List<(Object obj, float due)> _doomed = new List<(Object, float)>();
        static readonly List<Routine> _routines = new List<Routine>();
        static readonly List<Invocation> _invokes = new List<Invocation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float _fixedAccumulator;

        /// <summary>The frame number; 0 before the first frame.</summary>
        public static int Frame { get; private set; }
        /// <summary>Seconds of real time each frame stands for.</summary>
        public static float FrameSeconds { get; set; } = 1f / 60f;
        /// <summary>True once the game asked to quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Sets the screen's size in pixels.</summary>
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        /// <summary>What OnGUI drew in the last frame: each text with its rect.</summary>
        public static IReadOnlyList<(string text, Rect rect)> Drawn => GUIHost.Drawn;

        /// <summary>The first live GameObject of that name, active or not.</summary>
        public static GameObject FindObject(string name) => All.FirstOrDefault(g => g.name == name && !g.destroyed);

        /// <summary>Clears the scene, the clocks and the listener's pause (tests start from nothing).</summary>
        public static void Reset()
        {
            foreach (var g in All.ToArray()) if (g.transform.parent == null) g.DestroyNow();
            All.Clear(); _behaviours.Clear(); _doomed.Clear(); _routines.Clear(); _invokes.Clear();
            Frame = 0; _fixedAccumulator = 0f; QuitRequested = false;
            Time.Reset();
            AudioListener.pause = false;
            ScriptedInput.Reset();
        }

        /// <summary>Runs the assembly's [RuntimeInitializeOnLoadMethod] methods in Unity's order.</summary>
        public static void Boot(Assembly game)
        {
            var order = new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad };
            Type[] types;
            try { types = game.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            var found = types.SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.a != null).ToList();
            foreach (var stage in order)
                foreach (var (m, _) in found.Where(x => x.a.loadType == stage))
                    Guard(() => m.Invoke(null, null));
        }

        /// <summary>Runs frames until the count is reached or the game quits; after each, calls back with the frame number.</summary>
        public static void Run(int frames, Action<int> afterFrame = null)
        {
            for (int i = 0; i < frames && !QuitRequested; i++) { Step(); afterFrame?.Invoke(Frame); }
        }

        /// <summary>Calls OnApplicationQuit and saves the player prefs, as the engine does when it closes.</summary>
        public static void Shutdown()
        {
            foreach (var b in _behaviours.ToArray()) if (b.awoken) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Step()
        {
            Frame++;
            Time.BeginFrame(FrameSeconds);
            ScriptedInput.BeginFrame(Frame);
            RunStarts();
            _fixedAccumulator += Time.deltaTime;
            while (_fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixed();
                Each("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Resume(r => r.wait is WaitForFixedUpdate);
                Time.EndFixed();
            }
            RunStarts();
            Each("Update");
            foreach (var inv in _invokes.ToArray())
                if (Time.time >= inv.due && _invokes.Contains(inv))
                {
                    if (inv.repeat > 0f) inv.due += inv.repeat; else _invokes.Remove(inv);
                    if (inv.owner) Call(inv.owner, inv.method);
                }
            Resume(r => r.wait == null || r.wait is WaitForSeconds || r.wait is WaitForSecondsRealtime
                || r.wait is CustomYieldInstruction || r.wait is Routine || r.wait is Coroutine);
            AudioSource.EngineTick(Time.unscaledDeltaTime);
            ParticleSystem.EngineTick(Time.deltaTime);
            VideoPlayer.EngineTick(Time.deltaTime);
            Each("LateUpdate");
            Camera.EngineRender();
            var gui = new List<Action>();
            foreach (var b in _behaviours.ToArray())
                if (b.liveEnabled && Method(b.GetType(), "OnGUI", 0) is MethodInfo m) { var bb = b; gui.Add(() => { if (bb.liveEnabled) Guard(() => m.Invoke(bb, null)); }); }
            GUIHost.Run(gui);
            Resume(r => r.wait is WaitForEndOfFrame);
            foreach (var d in _doomed.ToArray())
                if (d.due <= Time.time) { _doomed.Remove(d); Object.DestroyImmediate(d.obj); }
        }

        static void RunStarts()
        {
            foreach (var b in _behaviours.ToArray())
                if (b.liveEnabled && !b.started)
                {
                    b.started = true;
                    if (Method(b.GetType(), "Start", 0) is MethodInfo m)
                        Guard(() => { if (m.Invoke(b, null) is IEnumerator e) StartCoroutine((MonoBehaviour)b, e); });
                }
        }

        static void Each(string method)
        {
            foreach (var b in _behaviours.ToArray())
                if (b.liveEnabled && b.started) Call(b, method);
        }

        internal static void Guard(Action a)
        {
            try { a(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static MethodInfo Method(Type t, string name, int parameters)
        {
            if (_methods.TryGetValue((t, name, parameters), out var m)) return m;
            for (var k = t; k != null && k != typeof(MonoBehaviour) && m == null; k = k.BaseType)
                m = k.GetMethods(Any | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
            return _methods[(t, name, parameters)] = m;
        }

        /// <summary>Calls a script's message method by name, if it declares one.</summary>
        internal static void Call(Behaviour b, string method, object arg = null, bool withArg = false)
        {
            if (!(b is MonoBehaviour)) return;
            var m = withArg ? Method(b.GetType(), method, 1) : null;
            if (m != null) { Guard(() => m.Invoke(b, new[] { arg })); return; }
            m = Method(b.GetType(), method, 0);
            if (m != null) Guard(() => m.Invoke(b, null));
        }

        /// <summary>Calls the method (0 or 1 parameter) on every enabled script of the object that declares it.</summary>
        internal static void Message(GameObject go, string method, object arg)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b && b.isActiveAndEnabled) Call(b, method, arg, true);
        }

        /// <summary>The enabled scripts of the object that declare the message with that many parameters, in component order.</summary>
        internal static IEnumerable<(MonoBehaviour script, MethodInfo method)> Receivers(GameObject go, string method, int parameters)
        {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour b && b.liveEnabled && Method(b.GetType(), method, parameters) is MethodInfo m) yield return (b, m);
        }

        internal static void Register(GameObject go) => All.Add(go);
        internal static void Unregister(GameObject go) => All.Remove(go);

        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (var g in All.ToArray())
            {
                if (g.destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.components) if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        static int Order(Type t) => t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        internal static void Attach(Behaviour b)
        {
            int o = Order(b.GetType()), i = _behaviours.Count;
            while (i > 0 && Order(_behaviours[i - 1].GetType()) > o) i--;
            _behaviours.Insert(i, b);
            Refresh(b);
        }

        /// <summary>Brings a behaviour's Awake / OnEnable / OnDisable up to date with its state.</summary>
        internal static void Refresh(Behaviour b)
        {
            if (b.destroyed || b.go == null) return;
            if (!b.awoken && b.go.activeInHierarchy)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b.destroyed) return;
            }
            bool live = b.isActiveAndEnabled && b.awoken;
            if (live == b.liveEnabled) return;
            b.liveEnabled = live;
            Call(b, live ? "OnEnable" : "OnDisable");
            if (!b.go.activeInHierarchy) StopCoroutines(b);
        }

        internal static void ScheduleDestroy(Object obj, float t) => _doomed.Add((obj, Time.time + t));

        // ---- Instantiate --------------------------------------------------------------------

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldStays)
        {
            GameObject source = original as GameObject ?? (original as Component)?.go;
            // Objects other than GameObjects and components are copied field by field and keep the
            // original's name, whereas Unity's Instantiate appends "(Clone)" to those copies too.
            if (source == null) return original.CopyOf();
            var map = new Dictionary<Object, Object>();
            var made = new List<Behaviour>();
            var copy = CloneTree(source, map, made);
            copy.name = source.name + "(Clone)";
            var t = copy.transform;
            if (parent != null) t.SetParent(parent, false);
            if (position.HasValue) t.SetPositionAndRotation(position.Value, rotation.Value);
            else if (parent != null && worldStays) t.SetPositionAndRotation(source.transform.position, source.transform.rotation);
            foreach (var c in map.Values.OfType<Component>().ToList()) Remap(c, map);
            foreach (var b in made) Attach(b);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<Behaviour> made)
        {
            var g = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.SetLocalPositionAndRotation(src.transform.localPosition, src.transform.localRotation);
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g; n.name = g.name;
                for (var k = c.GetType(); k != null && k != typeof(Object); k = k.BaseType)
                    foreach (var f in k.GetFields(Any | BindingFlags.DeclaredOnly))
                        if (k.Assembly != typeof(Object).Assembly ? f.IsPublic || f.IsDefined(typeof(SerializeField)) : !f.Name.Contains("awoken") && f.Name != "started" && f.Name != "liveEnabled" && f.Name != "go")
                            if (!f.IsInitOnly && !f.IsLiteral) f.SetValue(n, f.GetValue(c) is Array a ? a.Clone() : f.GetValue(c));
                g.components.Add(n);
                map[c] = n;
                n.EngineAdded();
                if (n is Behaviour b) made.Add(b);
            }
            foreach (var child in src.transform.children.ToArray()) CloneTree(child.go, map, made).transform.SetParent(g.transform, false);
            if (!src.activeSelf) g.SetActive(false);
            return g;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var k = c.GetType(); k != null && k != typeof(Component); k = k.BaseType)
                foreach (var f in k.GetFields(Any | BindingFlags.DeclaredOnly))
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(c) is Object o && map.TryGetValue(o, out var n) && !f.IsInitOnly)
                        f.SetValue(c, n);
        }

        // ---- Coroutines and invokes ------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator e)
        {
            if (e == null) return null;
            var r = new Routine { owner = owner, body = e };
            _routines.Add(r);
            Advance(r);
            return r.handle;
        }

        static void Advance(Routine r)
        {
            bool more;
            try { more = r.body.MoveNext(); }
            catch (Exception ex) { Debug.LogException(ex); more = false; }
            if (!more) { r.done = true; _routines.Remove(r); return; }
            var w = r.body.Current;
            if (w is IEnumerator inner && !(w is CustomYieldInstruction)) w = StartCoroutine(r.owner, inner)?.routine;
            else if (w is Coroutine c) w = c.routine;
            r.at = Frame;
            if (w is WaitForSeconds s) s.until = Time.time + s.seconds;
            if (w is WaitForSecondsRealtime rs) rs.until = Time.realtimeSinceStartup + rs.seconds;
            r.wait = w;
        }

        static void Resume(Func<Routine, bool> kind)
        {
            foreach (var r in _routines.ToArray())
            {
                if (r.done || !_routines.Contains(r) || !kind(r)) continue;
                if (r.at == Frame && !(r.wait is WaitForEndOfFrame) && !(r.wait is WaitForFixedUpdate)) continue;
                if (!r.owner || !r.owner.gameObject.activeInHierarchy) { _routines.Remove(r); continue; }
                bool ready = r.wait switch
                {
                    WaitForSeconds s => Time.time >= s.until,
                    WaitForSecondsRealtime s => Time.realtimeSinceStartup >= s.until,
                    CustomYieldInstruction y => !y.keepWaiting,
                    Routine inner => inner.done,
                    _ => true,
                };
                if (ready) Advance(r);
            }
        }

        internal static void StopCoroutine(Coroutine c) { if (c?.routine != null) { c.routine.done = true; _routines.Remove(c.routine); } }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator e) => _routines.RemoveAll(r => r.owner == (object)owner && r.body == e && (r.done = true));
        internal static void StopCoroutines(Behaviour owner) => _routines.RemoveAll(r => ReferenceEquals(r.owner, owner) && (r.done = true));

        internal static void Schedule(MonoBehaviour owner, string method, float delay, float repeat)
            => _invokes.Add(new Invocation { owner = owner, method = method, due = Time.time + delay, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => _invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => _invokes.Any(i => ReferenceEquals(i.owner, owner) && i.method == method);

        internal sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public object wait;
            public bool done;
            public int at;
            public Coroutine handle;
            public Routine() { handle = new Coroutine(this); }
        }

        sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due, repeat;
        }
    }
}
