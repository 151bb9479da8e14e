// Stand-in for Unity's player loop: Player (driven by the start program), Time, coroutines and yield instructions, Awaitable, the main-thread SynchronizationContext, Instantiate's cloner.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    // The host's frame loop. A start program calls Player.Init() once on its main thread, builds its objects, then Player.Run()
    // (or Player.RunFrame() in its own loop) with its input. Application.Quit() ends Run.
    public static class Player
    {
        static readonly List<GameObject> roots = new();
        static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<MonoBehaviour> pendingStart = new();
        static readonly List<Coroutine> coroutines = new();
        static readonly List<(Object obj, float time)> pendingDestroy = new();
        static readonly List<Invocation> invokes = new();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new();
        static readonly Stopwatch clock = new();
        static readonly MainThreadContext context = new();
        static bool initialized;
        static int mainThreadId = -1;
        static bool sceneLoaded;
        internal static bool quitRequested;
        static float lastFrameReal, fixedLag;
        static Action hostInput;

        internal static List<GameObject> Roots => roots;
        public static SynchronizationContext Context => context;
        public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;
        public static bool IsQuitting => quitRequested;
        // How many work items have been posted to the main thread so far: the player waits until it stops growing.
        internal static long MainThreadWork => Interlocked.Read(ref context.posted);

        // Installs the main-thread SynchronizationContext on the calling thread, starts the clock, picks the data folder
        // (argument, else SYDENOR_DATA, else ./data) and runs [RuntimeInitializeOnLoadMethod] methods up to BeforeSceneLoad.
        public static void Init(string dataFolder = null)
        {
            if (initialized) return;
            initialized = true;
            mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(context);
            clock.Start();
            Application.SetDataFolder(dataFolder);
            RunInitializers(t => t != RuntimeInitializeLoadType.AfterSceneLoad);
        }

        // Script assemblies: the program and what it references (loaded here if need be) that build on UnityEngine.
        static IEnumerable<Assembly> ScriptAssemblies()
        {
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (Assembly.GetEntryAssembly() is { } entry) queue.Enqueue(entry);
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName)) continue;
                var refs = a.GetReferencedAssemblies();
                if (refs.Any(r => r.Name == "UnityEngine")) yield return a;
                foreach (var r in refs)
                {
                    if (seen.Contains(r.FullName) || r.Name is "netstandard" or "mscorlib" || r.Name.StartsWith("System") || r.Name.StartsWith("Microsoft")) continue;
                    Assembly loaded = null;
                    try { loaded = Assembly.Load(r); } catch (Exception e) when (e is System.IO.IOException or BadImageFormatException) { }
                    if (loaded != null) queue.Enqueue(loaded);
                }
            }
        }

        static void RunInitializers(Func<RuntimeInitializeLoadType, bool> which)
        {
            var found = new List<(RuntimeInitializeLoadType, MethodInfo)>();
            foreach (var asm in ScriptAssemblies())
            {
                Type[] types; try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is { } a && which(a.loadType)) found.Add((a.loadType, m));
            }
            foreach (var (_, m) in found.OrderBy(f => f.Item1 == RuntimeInitializeLoadType.AfterSceneLoad ? 99 : (int)f.Item1))
                try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        // Runs frames until Application.Quit() is called or until() answers true, then shuts down as Unity does on quit.
        // input() plays the host's devices inside each frame, where Unity's Input System updates (after FixedUpdate, before Update).
        public static void Run(Func<bool> until = null, Action input = null)
        {
            Init();
            hostInput = input;
            while (!quitRequested && (until == null || !until())) RunFrame();
            if (quitRequested) Shutdown();
        }

        // One frame: Start, FixedUpdate, input, main-thread work, Invoke, Update, coroutines, LateUpdate, canvases, end of frame, destruction; then waits for Application.targetFrameRate.
        public static void RunFrame()
        {
            Init();
            if (!sceneLoaded) { sceneLoaded = true; RunInitializers(t => t == RuntimeInitializeLoadType.AfterSceneLoad); }
            // The host's work between frames has its Destroy done before Start.
            RunDestroys();
            var now = (float)clock.Elapsed.TotalSeconds;
            var real = Time.frameCount == 0 ? 0 : Math.Min(now - lastFrameReal, Time.maximumDeltaTime);
            lastFrameReal = now;
            Time.unscaledDeltaTime = real; Time.unscaledTime += real;
            Time.deltaTime = real * Time.timeScale; Time.time += Time.deltaTime;
            Time.frameCount++;

            RunStarts();
            if (Time.frameCount == 1) foreach (var b in behaviours.ToList()) if (b.started && b.isActiveAndEnabled) CallMessage(b, "OnApplicationFocus", true);
            for (fixedLag += Time.deltaTime; fixedLag >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0; fixedLag -= Time.fixedDeltaTime)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                if (fixedLag > Time.maximumDeltaTime) fixedLag = Time.fixedDeltaTime;
            }
            try { hostInput?.Invoke(); } catch (Exception e) { Debug.LogException(e); }
            context.Drain();
            RunInvokes();
            Broadcast("Update");
            RunCoroutines(false);
            Broadcast("LateUpdate");
            Canvas.RenderCanvases();
            RunCoroutines(true);
            for (int n = endOfFrame.Count; n > 0 && endOfFrame.TryDequeue(out var action); n--)
                try { action(); } catch (Exception e) { Debug.LogException(e); }
            RunDestroys();

            // When targetFrameRate is zero or negative, this stub still caps the loop at 60 frames
            // per second by sleeping. Unity on desktop instead treats the default of -1 as
            // rendering as fast as possible unless vsync limits it.
            var rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            var wait = 1.0 / rate - (clock.Elapsed.TotalSeconds - now);
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        }

        internal static float RealTime => (float)clock.Elapsed.TotalSeconds;

        // Unity's quit: OnApplicationQuit, Application.quitting, every object destroyed, PlayerPrefs saved. Run calls it after Application.Quit().
        public static void Shutdown()
        {
            foreach (var b in behaviours.ToList()) CallMessage(b, "OnApplicationQuit");
            Application.RaiseQuitting();
            foreach (var r in roots.ToList()) DestroyNow(r);
            PlayerPrefs.Save();
        }

        // ---------- life cycle ----------
        internal static void AddRoot(GameObject g) { if (!roots.Contains(g)) roots.Add(g); }
        internal static void RemoveRoot(GameObject g) => roots.Remove(g);

        internal static void Register(MonoBehaviour b) => behaviours.Add(b);
        internal static void Added(MonoBehaviour b)
        {
            behaviours.Add(b);
            if (b.go.activeInHierarchy) ActivateOne(b);
        }
        internal static void ActivateOne(MonoBehaviour b) { Awake(b); if (b.enabled && b.go.activeInHierarchy && !b.destroyed) Enable(b); }
        static void Awake(MonoBehaviour b) { if (b.awoken) return; b.awoken = true; CallMessage(b, "Awake"); }
        internal static void Enable(MonoBehaviour b)
        {
            if (b.enableCalled || b.destroyed) return;
            b.enableCalled = true;
            if (!b.started && !pendingStart.Contains(b)) pendingStart.Add(b);
            CallMessage(b, "OnEnable");
        }
        internal static void Disable(MonoBehaviour b)
        {
            if (!b.enableCalled) return;
            b.enableCalled = false;
            CallMessage(b, "OnDisable");
        }

        // A GameObject's activeInHierarchy flipped: Awake/OnEnable or OnDisable through its active subtree, parents first.
        internal static void ActiveChanged(GameObject g, bool nowActive)
        {
            foreach (var t in g.transform.Walk(t => ReferenceEquals(t.gameObject, g) || t.gameObject.activeSelf).ToList())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().Where(b => !b.destroyed).ToList())
                {
                    if (nowActive != t.gameObject.activeInHierarchy) break;
                    if (nowActive) { Awake(b); if (b.enabled && t.gameObject.activeInHierarchy) Enable(b); }
                    else { Disable(b); StopCoroutines(b, c => true); }
                }
        }

        static void RunStarts()
        {
            for (int round = 0; round < 8 && pendingStart.Count > 0; round++)
            {
                var list = pendingStart.ToList(); pendingStart.Clear();
                foreach (var b in list)
                {
                    if (b.started || !b.isActiveAndEnabled) continue;
                    b.started = true;
                    var m = FindMethod(b.GetType(), "Start", 0);
                    if (m != null && Call(b, m, null) is IEnumerator e) StartCoroutine(b, e, null);
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (var b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled) CallMessage(b, message);
        }

        internal static void SendToSubtree(GameObject g, string message)
        {
            foreach (var t in g.transform.Walk().ToList())
                foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().Where(b => b.awoken && !b.destroyed).ToList()) CallMessage(b, message);
        }
        internal static void RectChanged(RectTransform r)
        {
            if (r.go == null || !r.go.activeInHierarchy) return;
            foreach (var b in r.go.components.OfType<MonoBehaviour>().Where(b => b.enableCalled).ToList()) CallMessage(b, "OnRectTransformDimensionsChange");
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, name, args), out var m)) return m;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object) && m == null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethodDefinition);
                return methods[(type, name, args)] = m;
            }
        }
        internal static object Call(object target, MethodInfo m, object arg)
        {
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException, target as Object); return null; }
        }
        internal static void CallMessage(object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            if (m != null) Call(target, m, null);
        }
        static void CallMessage(object target, string name, object arg)
        {
            var m = FindMethod(target.GetType(), name, 1);
            if (m != null) Call(target, m, arg);
        }

        // ---------- destruction ----------
        internal static void ScheduleDestroy(Object o, float t)
        {
            lock (pendingDestroy) if (!pendingDestroy.Any(p => ReferenceEquals(p.obj, o))) pendingDestroy.Add((o, Time.time + t));
        }
        static void RunDestroys()
        {
            List<Object> due;
            lock (pendingDestroy) { due = pendingDestroy.Where(p => p.time <= Time.time).Select(p => p.obj).ToList(); pendingDestroy.RemoveAll(p => p.time <= Time.time); }
            foreach (var o in due) if (Object.Alive(o)) DestroyNow(o);
        }
        internal static void DestroyNow(Object o)
        {
            switch (o)
            {
                case GameObject g:
                    bool was = g.activeInHierarchy;
                    g.destroying = true;
                    if (was) ActiveChanged(g, false);
                    foreach (var c in g.transform.children.ToList()) DestroyNow(c.gameObject);
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    var p = g.transform.parentValue;
                    if (p is null) roots.Remove(g); else p.children.Remove(g.transform);
                    g.transform.destroyed = true; g.destroyed = true;
                    break;
                case Transform t when !t.destroyed:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c.go is not null && c.go.activeInHierarchy && c is MonoBehaviour m) Disable(m);
                    DestroyComponent(c);
                    c.go?.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }
        static void DestroyComponent(Component c)
        {
            if (c is Transform) return;
            if (c is MonoBehaviour b)
            {
                StopCoroutines(b, x => true); CancelInvoke(b, null);
                if (b.awoken) CallMessage(b, "OnDestroy");
                behaviours.Remove(b); pendingStart.Remove(b);
                b.destroyed = true;
                b.destroyCts?.Cancel();
            }
            c.destroyed = true;
        }

        // ---------- Invoke ----------
        sealed class Invocation { public MonoBehaviour target; public string name; public float at, repeat; }
        internal static void AddInvoke(MonoBehaviour b, string name, float time, float repeat) => invokes.Add(new Invocation { target = b, name = name, at = Time.time + time, repeat = repeat });
        internal static void CancelInvoke(MonoBehaviour b, string name) => invokes.RemoveAll(i => ReferenceEquals(i.target, b) && (name == null || i.name == name));
        static void RunInvokes()
        {
            foreach (var i in invokes.Where(i => i.at <= Time.time).ToList())
            {
                if (!i.target) { invokes.Remove(i); continue; }
                if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
                var m = FindMethod(i.target.GetType(), i.name, 0);
                if (m == null) Debug.LogError($"Trying to Invoke method: {i.target.GetType().Name}.{i.name} couldn't be called.");
                else Call(i.target, m, null);
            }
        }

        // ---------- coroutines ----------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.Where(c => ReferenceEquals(c.owner, owner) && which(c)).ToList()) Finish(c);
        }
        static void Finish(Coroutine c) { c.done = true; c.stack.Clear(); coroutines.Remove(c); }

        static void Step(Coroutine c)
        {
            c.lastFrame = Time.frameCount; c.wait = null; c.resumeAt = 0; c.endOfFrame = false;
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.owner); Finish(c); return; }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) Finish(c); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case Coroutine other: if (other.done) continue; c.wait = () => other.done; return;
                    case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; return;
                    case WaitForEndOfFrame: c.endOfFrame = true; return;
                    case AsyncOperation op: if (op.isDone) continue; c.wait = () => op.isDone; return;
                    // Yielding WaitForFixedUpdate lands here in this stub, like any other unlisted
                    // value, so the coroutine resumes on the next frame's pass after Update. Unity
                    // resumes it right after FixedUpdate.
                    default: return;
                }
            }
        }
        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done || c.endOfFrame != endOfFrame) continue;
                if (!endOfFrame && c.lastFrame == Time.frameCount) continue;
                if (c.wait != null && !c.wait()) continue;
                if (c.resumeAt > Time.time) continue;
                if (!c.owner || !c.owner.go.activeInHierarchy) { Finish(c); continue; }
                Step(c);
            }
        }

        // ---------- main thread ----------
        internal static void Post(Action a) => context.Post(_ => a(), null);
        static readonly ConcurrentQueue<Action> endOfFrame = new();
        internal static void AtEndOfFrame(Action a) => endOfFrame.Enqueue(a);

        sealed class MainThreadContext : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new();
            public long posted;
            public override void Post(SendOrPostCallback d, object state) { Interlocked.Increment(ref posted); queue.Enqueue((d, state)); }
            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                Post(_ => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }, null);
                done.Wait();
                if (error != null) throw error;
            }
            public override SynchronizationContext CreateCopy() => this;
            public void Drain()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                    try { item.Item1(item.Item2); } catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime { get; internal set; }
        public static float realtimeSinceStartup => Player.RealTime;
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new();
        internal bool done, endOfFrame;
        internal Func<bool> wait;
        internal float resumeAt;
        internal int lastFrame;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) => waitTime = time;
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1; return false;
            }
        }
        public override void Reset() => until = -1;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) => this.predicate = predicate;
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> onCompleted;
        public bool isDone { get; private set; }
        /// <summary>
        /// In this stub, progress is only ever 0 or 1. Unity reports intermediate values as the
        /// work advances, and a scene load climbs to 0.9 before activation.
        /// </summary>
        public virtual float progress => isDone ? 1 : 0;
        /// <summary>
        /// Nothing in this stub reads allowSceneActivation or priority; they are only stored.
        /// Setting allowSceneActivation to false does not hold a load at 0.9 as it does in Unity,
        /// and priority has no effect on order.
        /// </summary>
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        // Unity raises 'completed' on the main thread; a handler added after completion runs at once.
        public event Action<AsyncOperation> completed { add { if (isDone) value(this); else onCompleted += value; } remove => onCompleted -= value; }
        public Awaiter GetAwaiter() => new(this);
        public readonly struct Awaiter : INotifyCompletion
        {
            readonly AsyncOperation op;
            internal Awaiter(AsyncOperation op) => this.op = op;
            public bool IsCompleted => op.isDone;
            public void OnCompleted(Action continuation) => op.completed += _ => continuation();
            public void GetResult() { }
        }
        internal void Complete() => Player.Post(() => { isDone = true; onCompleted?.Invoke(this); });
    }

    // Unity 6 Awaitable: MainThreadAsync resumes on the player loop's thread, BackgroundThreadAsync on a pool thread;
    // each completes at once when already on such a thread.
    public class Awaitable
    {
        readonly Action<Action> schedule;
        Awaitable(Action<Action> schedule) => this.schedule = schedule;
        public bool IsCompleted => schedule == null;
        public Awaiter GetAwaiter() => new(this);
        public static Awaitable MainThreadAsync() => new(Player.IsMainThread ? null : c => Player.Post(c));
        public static Awaitable EndOfFrameAsync() => new(Player.AtEndOfFrame);
        public static Awaitable BackgroundThreadAsync() => new(Player.IsMainThread ? c => ThreadPool.UnsafeQueueUserWorkItem(_ => c(), null) : null);
        public readonly struct Awaiter : ICriticalNotifyCompletion
        {
            readonly Awaitable a;
            internal Awaiter(Awaitable a) => this.a = a;
            public bool IsCompleted => a.IsCompleted;
            public void GetResult() { }
            public void OnCompleted(Action continuation) { if (a.schedule == null) continuation(); else a.schedule(continuation); }
            public void UnsafeOnCompleted(Action continuation) => OnCompleted(continuation);
        }
    }

    // Instantiate: copies a GameObject tree (or a single asset), remapping references inside the copied tree as Unity does;
    // user scripts get their serialized fields copied (public or [SerializeField]), private state starts fresh.
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo is null)
            {
                var type = original.GetType();
                Object copy;
                if (type.GetConstructor(new[] { type }) is { } copyCtor) copy = (Object)copyCtor.Invoke(new object[] { original });
                else { copy = (Object)Activator.CreateInstance(type, true); CopyFields(original, copy, new Dictionary<Object, Object>(), true, 0); }
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var root = CopyTree(srcGo.transform, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && p.Key is not Transform)) CopyFields(pair.Key, pair.Value, map, false, 0);
            foreach (var pair in map.Where(p => p.Key is Transform)) CopyTransform((Transform)pair.Key, (Transform)pair.Value);
            var rt = root.transform;
            Player.AddRoot(root);
            if (parent is not null) rt.SetParent(parent, worldPositionStays && !position.HasValue);
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation ?? Quaternion.identity; }
            if (root.activeInHierarchy)
                foreach (var t in rt.Walk(t => t.gameObject.activeSelf).ToList())
                    foreach (var b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                        if (!b.destroyed && t.gameObject.activeInHierarchy) Player.ActivateOne(b);
            return map[original];
        }

        static GameObject CopyTree(Transform src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, src is RectTransform);
            map[src.gameObject] = go; map[src] = go.transform;
            go.layer = src.gameObject.layer; go.tag = src.gameObject.tag;
            if (!src.gameObject.activeSelf) go.SetActiveQuiet(false);
            foreach (var c in src.gameObject.components.Where(c => c is not Transform && !c.destroyed))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = go; go.components.Add(copy); map[c] = copy;
                if (copy is MonoBehaviour mb) Player.Register(mb);
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledQuiet(b.enabled);
            }
            foreach (var child in src.children)
            {
                var cg = CopyTree(child, map);
                cg.transform.parentValue = go.transform; go.transform.children.Add(cg.transform);
            }
            return go;
        }

        static void CopyTransform(Transform s, Transform d)
        {
            d.localRotation = s.localRotation; d.localScale = s.localScale;
            if (s is RectTransform a && d is RectTransform b)
            { b.anchorMin = a.anchorMin; b.anchorMax = a.anchorMax; b.pivot = a.pivot; b.sizeDelta = a.sizeDelta; b.anchoredPosition3D = a.anchoredPosition3D; }
            else d.localPosition = s.localPosition;
        }

        static readonly HashSet<Type> engineBases = new() { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, bool all, int depth)
        {
            for (var t = src.GetType(); t != null && t != typeof(object) && !engineBases.Contains(t); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool serialized = all || engine || (f.IsPublic && !f.IsInitOnly) || f.IsDefined(typeof(SerializeField));
                    if (!serialized) continue;
                    if (!(engine || all) && !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map, depth));
                }
            }
        }
        static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t) || t.IsArray || t.IsDefined(typeof(SerializableAttribute), false)
            || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string: return v;
                case Array a when depth < 10:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                    return na;
                case IList l when depth < 10 && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(CopyValue(x, map, depth + 1));
                    return nl;
            }
            var type = v.GetType();
            if (type.IsValueType || type.IsPrimitive || depth >= 10 || type.Assembly == typeof(object).Assembly || !type.IsDefined(typeof(SerializableAttribute), false) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) == null) return v;
            var copy = Activator.CreateInstance(type, true);
            CopyFields(v, copy, map, false, depth + 1);
            return copy;
        }
    }
}
