// Stand-in for the Unity engine (not the engine): the frame loop (Engine), script lifecycle,
// coroutines, Invoke, deferred destroy, Instantiate's cloning and the object registries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal sealed class InvokeEntry { public MonoBehaviour owner; public string method; public double time; public float rate; }
        internal static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, double>> pendingDestroy = new List<KeyValuePair<Object, double>>();
        internal static bool inFrame, inFixedStep;
        static int fixedStepCount, batchDepth;
        static readonly List<Component> batch = new List<Component>();
        static bool initBefore, initAfter;

        // ---------------------------------------------------------------- Host part: the loop

        // Host part: runs one frame of deltaTime seconds (unscaled), in Unity's order.
        public static void Step(float deltaTime)
        {
            RunRuntimeInitializers(false);
            inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime_ = deltaTime; Time.unscaledTime_ += deltaTime; Time.realtime_ += deltaTime;
                double sdt = Math.Min(deltaTime, Time.maximumDeltaTime) * (double)Time.timeScale_;
                Time.deltaTime_ = sdt; Time.time_ += sdt;

                RunStarts();   // Start also comes before a script's first FixedUpdate, as in Unity
                while (Time.fixedTime_ + Time.fixedDeltaTime <= Time.time_ + 1e-7)
                {
                    Time.fixedTime_ += Time.fixedDeltaTime;
                    fixedStepCount++;
                    inFixedStep = true;
                    try
                    {
                        foreach (var mb in Sorted()) if (Running(mb)) Call(mb, Msgs(mb).FixedUpdate);
                        try { Physics2D.Simulate(Time.fixedDeltaTime); } catch (Exception e) { Debug.LogException(e); }
                        RunCoroutines(co => co.wait is WaitForFixedUpdate && co.yieldFixedStep < fixedStepCount);
                    }
                    finally { inFixedStep = false; }
                }
                RunStarts();
                foreach (var mb in Sorted()) if (Running(mb)) Call(mb, Msgs(mb).Update);
                RunCoroutines(FrameReady);
                RunInvokes();
                foreach (var c in components.ToArray())
                    if (!c.destroyed && c.gameObject_.IsLive)
                        try { c.EngineUpdate((float)sdt); } catch (Exception e) { Debug.LogException(e); }
                foreach (var mb in Sorted()) if (Running(mb)) Call(mb, Msgs(mb).LateUpdate);
                foreach (var c in components.ToArray())
                    if (!c.destroyed && c.gameObject_.IsLive)
                        try { c.EngineLateUpdate(); } catch (Exception e) { Debug.LogException(e); }
                // No rendering happens in this stub, so WaitForEndOfFrame resumes right after the
                // late updates; in Unity it resumes after the cameras and GUI have rendered the
                // frame.
                RunCoroutines(co => co.wait is WaitForEndOfFrame);
                ProcessDestroys();
                SceneManager.RunPendingLoads();
            }
            finally { inFrame = false; inFixedStep = false; }
        }

        // Host part: steps frames of `frame` seconds until `seconds` have passed.
        public static void Run(float seconds, float frame = 1f / 60f)
        {
            int n = (int)Math.Ceiling(seconds / frame - 1e-4);
            for (int i = 0; i < n; i++) Step(frame);
        }

        // Host part: destroys every object (OnDisable/OnDestroy run), prefabs and DontDestroyOnLoad
        // ones included; clears scenes and their builders, time, the log, and lets
        // RuntimeInitializeOnLoadMethod methods run again. PlayerPrefs are kept (they are on disk).
        public static void Reset()
        {
            inFrame = false; inFixedStep = false;
            Physics2D.ResetState(); // no Exit messages to objects that are going too
            foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform_.parent_ == null) DestroyNow(g);
            objects.Clear(); components.Clear(); coroutines.Clear(); invokes.Clear();
            pendingDestroy.Clear(); batch.Clear(); batchDepth = 0; fixedStepCount = 0; version++;
            SceneManager.ResetAll();
            Physics2D.ResetState(); // and nothing their OnDisable/OnDestroy set stays
            InputSystem.Keyboard.current.ReleaseAll();
            Time.Reset();
            initBefore = initAfter = false;
            lock (Debug.Logged) Debug.Logged.Clear();
        }

        // Live components of active objects outside prefabs (for other stand-in areas).
        internal static IEnumerable<T> Live<T>() where T : Component
        {
            for (int i = 0; i < components.Count; i++)
                if (components[i] is T t && !t.destroyed && t.gameObject_.IsLive) yield return t;
        }

        // ---------------------------------------------------------------- messages and lifecycle

        internal sealed class Messages { public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy; public int order; }
        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] MethodsNamed(Type t, string name)
        {
            if (methodCache.TryGetValue((t, name), out var found)) return found;
            var list = new List<MethodInfo>();
            for (var k = t; k != null && k != typeof(MonoBehaviour) && k != typeof(object); k = k.BaseType)
                foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= 1 && !list.Any(x => SameSignature(x, m))) list.Add(m);
            return methodCache[(t, name)] = list.ToArray();
        }
        static bool SameSignature(MethodInfo a, MethodInfo b) =>
            a.GetParameters().Select(p => p.ParameterType).SequenceEqual(b.GetParameters().Select(p => p.ParameterType));

        // The method a message, Invoke or StartCoroutine(string) calls: one taking the argument if
        // there is one, else one without parameters.
        internal static MethodInfo FindMethod(Type t, string name, object arg)
        {
            MethodInfo none = null, one = null;
            foreach (var m in MethodsNamed(t, name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) none ??= m;
                else if (one == null && (arg == null ? !ps[0].ParameterType.IsValueType || arg == null : ps[0].ParameterType.IsInstanceOfType(arg) || Convertible(arg, ps[0].ParameterType))) one = m;
            }
            return arg != null ? one ?? none : none ?? one;
        }
        static bool Convertible(object arg, Type to) => arg is IConvertible && (to.IsPrimitive || to.IsEnum);
        static object[] ArgsFor(MethodInfo m, object arg)
        {
            var ps = m.GetParameters();
            if (ps.Length == 0) return null;
            var pt = ps[0].ParameterType;
            if (arg == null) return new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null };
            if (!pt.IsInstanceOfType(arg)) arg = pt.IsEnum ? Enum.ToObject(pt, arg) : Convert.ChangeType(arg, pt);
            return new[] { arg };
        }

        internal static Messages Msgs(Component c)
        {
            var t = c.GetType();
            if (messageCache.TryGetValue(t, out var ms)) return ms;
            MethodInfo M(string n) => MethodsNamed(t, n).FirstOrDefault(m => m.GetParameters().Length == 0 && !m.IsStatic);
            ms = new Messages
            {
                Awake = M("Awake"), OnEnable = M("OnEnable"), Start = M("Start"), Update = M("Update"), FixedUpdate = M("FixedUpdate"),
                LateUpdate = M("LateUpdate"), OnDisable = M("OnDisable"), OnDestroy = M("OnDestroy"),
                order = (t.GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault() as DefaultExecutionOrder)?.order ?? 0,
            };
            return messageCache[t] = ms;
        }

        // Calls a script method; an exception is logged (as Unity's console does) and the loop goes on.
        internal static object Call(Component c, MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            try { return m.Invoke(m.IsStatic ? null : c, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static bool Send(GameObject g, string method, object arg)
        {
            bool any = false;
            foreach (var c in g.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                var m = FindMethod(c.GetType(), method, arg);
                if (m == null) continue;
                any = true;
                object[] args;
                try { args = ArgsFor(m, arg); } catch (Exception e) { Debug.LogException(e); continue; }
                Call(c, m, args);
            }
            return any;
        }

        internal static int version;
        static int sortedVersion = -1;
        static MonoBehaviour[] sorted = new MonoBehaviour[0];
        static MonoBehaviour[] Sorted()
        {
            if (sortedVersion != version || sorted.Length == 0 && components.Count > 0)
            {
                sorted = components.OfType<MonoBehaviour>().OrderBy(mb => Msgs(mb).order).ToArray();
                sortedVersion = version;
            }
            return sorted;
        }
        static bool Running(MonoBehaviour mb) => !mb.destroyed && mb.enabledState && mb.started && mb.gameObject_.IsLive;

        static void RunStarts()
        {
            foreach (var mb in Sorted())
            {
                if (mb.destroyed || !mb.enabledState || mb.started || !mb.gameObject_.IsLive) continue;
                mb.started = true;
                if (Call(mb, Msgs(mb).Start) is IEnumerator e) StartCoroutine(mb, e, null);
            }
        }

        // Brings a component's Awake/OnEnable/OnDisable state in line with its object and enabled flag.
        // Inside a batch (scene build, Instantiate) this waits until the batch is complete.
        internal static void Activate(Component c)
        {
            if (batchDepth > 0) { if (!batch.Contains(c)) batch.Add(c); return; }
            Sync(c);
        }

        internal static void Batch(Action build)
        {
            batchDepth++;
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { batchDepth--; }
            if (batchDepth > 0) return;
            var list = batch.OrderBy(c => c is MonoBehaviour ? Msgs(c).order : 0).ToArray();
            batch.Clear();
            foreach (var c in list) Sync(c);
        }

        static void Sync(Component c)
        {
            if (c.destroyed || c.gameObject_ == null || c is Transform) return;
            var go = c.gameObject_;
            bool mb = c is MonoBehaviour;
            if (!go.IsLive)
            {
                if (c.enabledState) { c.enabledState = false; Disabled(c); }
                return;
            }
            if (!c.awoken)
            {
                c.awoken = true;
                if (mb) Call(c, Msgs(c).Awake);
                if (c.destroyed || !go.IsLive || c.enabledState) return;
            }
            bool want = c.WantsEnabled;
            if (want && !c.enabledState)
            {
                c.enabledState = true;
                if (mb) Call(c, Msgs(c).OnEnable);
                try { c.EngineEnable(); } catch (Exception e) { Debug.LogException(e); }
            }
            else if (!want && c.enabledState) { c.enabledState = false; Disabled(c); }
        }
        static void Disabled(Component c)
        {
            if (c is MonoBehaviour) Call(c, Msgs(c).OnDisable);
            try { c.EngineDisable(); } catch (Exception e) { Debug.LogException(e); }
        }

        static List<GameObject> Subtree(GameObject g)
        {
            var list = new List<GameObject>();
            void Add(GameObject x) { list.Add(x); foreach (var ch in x.transform_.children.ToArray()) Add(ch.gameObject); }
            Add(g);
            return list;
        }

        // Runs a change to activation or parenting, then calls OnEnable/OnDisable (and Awake) where it changed.
        internal static void ChangeHierarchy(GameObject g, Action change)
        {
            var all = Subtree(g);
            var before = all.Select(x => x.IsLive).ToArray();
            change();
            for (int i = 0; i < all.Count; i++)
            {
                var x = all[i];
                if (x.destroyed || before[i] == x.IsLive) continue;
                foreach (var c in x.components.ToArray())
                {
                    if (!before[i]) { Activate(c); continue; }
                    if (c is MonoBehaviour mb) StopRoutines(mb);
                    Sync(c);
                }
            }
        }

        static void StopRoutines(MonoBehaviour mb)
        {
            foreach (var co in mb.coroutines.ToArray()) StopCoroutine(co);
            invokes.RemoveAll(i => i.owner == mb);
        }

        // ---------------------------------------------------------------- destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroy.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.time_ + t : double.NegativeInfinity));
        }

        static void ProcessDestroys()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = pendingDestroy.Where(p => p.Value <= Time.time_ + 1e-6).ToArray();
                if (due.Length == 0) return;
                pendingDestroy.RemoveAll(p => p.Value <= Time.time_ + 1e-6);
                foreach (var p in due) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                var all = Subtree(g);
                foreach (var x in all)
                    foreach (var c in x.components.ToArray())
                    {
                        if (c is MonoBehaviour mb) StopRoutines(mb);
                        if (c.enabledState) { c.enabledState = false; Disabled(c); }
                    }
                foreach (var x in all)
                    foreach (var c in x.components.ToArray())
                        if (c.awoken && !c.destroyed && c is MonoBehaviour) Call(c, Msgs(c).OnDestroy);
                g.transform_.parent_?.children.Remove(g.transform_);
                foreach (var x in all)
                {
                    if (x.destroyed) continue;
                    x.destroyed = true;
                    foreach (var c in x.components) { c.destroyed = true; components.Remove(c); if (c is MonoBehaviour mb) StopRoutines(mb); }
                    objects.Remove(x);
                }
                version++;
            }
            else if (o is Component c)
            {
                if (c is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                if (c is MonoBehaviour mb) StopRoutines(mb);
                if (c.enabledState) { c.enabledState = false; Disabled(c); }
                if (c.awoken && c is MonoBehaviour) Call(c, Msgs(c).OnDestroy);
                c.destroyed = true;
                c.gameObject_?.components.Remove(c);
                components.Remove(c);
                version++;
            }
            else o.destroyed = true;
        }

        // ---------------------------------------------------------------- coroutines and Invoke

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.destroyed || mb.gameObject_ == null || !mb.gameObject_.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = mb, root = routine, methodName = methodName };
            co.stack.Push(routine);
            mb.coroutines.Add(co);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            co.owner.coroutines.Remove(co);
            coroutines.Remove(co);
        }

        static void Advance(Coroutine co)
        {
            co.wait = null;
            while (!co.done)
            {
                var top = co.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); StopCoroutine(co); return; }
                if (co.done) return;
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    StopCoroutine(co);
                    if (co.waiters != null)
                        foreach (var w in co.waiters.ToArray()) if (!w.done && w.wait == co) Advance(w);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is Coroutine other)
                {
                    if (other.done) continue;
                    (other.waiters ??= new List<Coroutine>()).Add(co);
                }
                co.wait = y;
                co.yieldFrame = Time.frameCount;
                co.yieldFixedStep = fixedStepCount;
                if (y is WaitForSeconds ws) co.waitUntil = (inFixedStep ? Time.fixedTime_ : Time.time_) + ws.seconds;
                return;
            }
        }

        static bool FrameReady(Coroutine co)
        {
            if (co.yieldFrame >= Time.frameCount) return false;
            switch (co.wait)
            {
                case WaitForFixedUpdate _: case WaitForEndOfFrame _: return false;
                case WaitForSeconds _: return Time.time_ >= co.waitUntil - 1e-6;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        static void RunCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (var co in coroutines.ToArray()) if (!co.done && ready(co)) Advance(co);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            invokes.Add(new InvokeEntry { owner = mb, method = method, time = Time.time_ + Math.Max(0f, time), rate = rate });
        }

        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (e.time > Time.time_ + 1e-6 || !invokes.Contains(e)) continue;
                if (e.owner.destroyed) { invokes.Remove(e); continue; }
                if (e.rate > 0f) e.time += e.rate; else invokes.Remove(e);
                var m = MethodsNamed(e.owner.GetType(), e.method).FirstOrDefault(x => x.GetParameters().Length == 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                else Call(e.owner, m);
            }
        }

        // ---------------------------------------------------------------- start-up

        static List<(int rank, bool before, MethodInfo m)> initMethods;
        static int initAssemblyCount;

        internal static void RunRuntimeInitializers(bool beforeSceneLoad)
        {
            if (beforeSceneLoad ? initBefore : initAfter) return;
            if (!beforeSceneLoad) RunRuntimeInitializers(true);
            if (beforeSceneLoad) initBefore = true; else initAfter = true;
            if (initMethods == null) try { Assembly.Load("Assembly-CSharp"); } catch { }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (initMethods == null || assemblies.Length != initAssemblyCount)
            {
                initAssemblyCount = assemblies.Length;
                initMethods = new List<(int, bool, MethodInfo)>();
                foreach (var asm in assemblies)
                {
                    string an = asm.GetName().Name ?? "";
                    if (asm.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an.StartsWith("xunit") || an.StartsWith("netstandard")
                        || an.StartsWith("mscorlib") || an.StartsWith("testhost") || an.StartsWith("NuGet")) continue;
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                        foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            if (!(m.GetCustomAttribute(typeof(RuntimeInitializeOnLoadMethodAttribute)) is RuntimeInitializeOnLoadMethodAttribute a)) continue;
                            int rank = a.loadType switch
                            {
                                RuntimeInitializeLoadType.SubsystemRegistration => 0, RuntimeInitializeLoadType.AfterAssembliesLoaded => 1,
                                RuntimeInitializeLoadType.BeforeSplashScreen => 2, _ => 3,
                            };
                            initMethods.Add((rank, a.loadType != RuntimeInitializeLoadType.AfterSceneLoad, m));
                        }
                }
                initMethods = initMethods.OrderBy(f => f.rank).ToList();
            }
            foreach (var (_, before, m) in initMethods.ToArray())
                if (before == beforeSceneLoad)
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        // ---------------------------------------------------------------- finding

        internal static IEnumerable<GameObject> LiveObjects(bool includeInactive) =>
            objects.Where(g => !g.destroyed && !g.InPrefab && (includeInactive || g.activeInHierarchy)).ToArray();

        internal static List<T> Find<T>(bool includeInactive, FindObjectsSortMode sort) where T : Object
        {
            var r = new List<T>();
            if (typeof(T) == typeof(GameObject)) r.AddRange(LiveObjects(includeInactive).Cast<T>());
            else
                foreach (var c in components)
                    if (c is T t && !c.destroyed && !c.gameObject_.InPrefab && (includeInactive || c.gameObject_.activeInHierarchy)) r.Add(t);
            // With FindObjectsSortMode.None the results keep the order of the objects or
            // components registry in this stub, whereas Unity gives no defined order for None.
            if (sort == FindObjectsSortMode.InstanceID) r.Sort((a, b) => a.instanceId.CompareTo(b.instanceId));
            return r;
        }

        internal static void SwapTransform(GameObject g, Type type)
        {
            var old = g.transform_;
            var nt = (Transform)Activator.CreateInstance(type, true);
            nt.localPosition_ = old.localPosition_; nt.localRotation_ = old.localRotation_; nt.localScale_ = old.localScale_;
            nt.parent_ = old.parent_;
            if (old.parent_ != null) old.parent_.children[old.parent_.children.IndexOf(old)] = nt;
            foreach (var ch in old.children) { ch.parent_ = nt; nt.children.Add(ch); }
            old.children.Clear();
            nt.gameObject_ = g;
            g.components[g.components.IndexOf(old)] = nt;
            components[components.IndexOf(old)] = nt;
            old.destroyed = true;
            g.transform_ = nt;
            version++;
        }

        // ---------------------------------------------------------------- Instantiate

        static readonly object Skip = new object();

        static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;
        static bool IsSystemType(Type t) => (t.Namespace ?? "").StartsWith("System");

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || IsSystemType(t)) return false;
            return IsEngineType(t) || (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        // Which fields a clone gets: for scripts the ones Unity serializes, for stand-in engine types
        // every instance field not marked [NonSerialized].
        static IEnumerable<FieldInfo> CopiedFields(Type t, Type stop)
        {
            bool script = !IsEngineType(t);
            for (var k = t; k != null && k != stop && k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component)
                 && k != typeof(Transform) && k != typeof(Object) && k != typeof(object) && k != typeof(ValueType); k = k.BaseType)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsLiteral) continue;
                    if (script && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !SerializableType(f.FieldType))) continue;
                    yield return f;
                }
        }

        // A component made by AddComponent gets what Unity's serializer gives a fresh script: empty
        // strings, arrays and lists, and instances of serializable classes instead of null.
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            if (depth > 7) return;
            foreach (var f in CopiedFields(obj.GetType(), null))
            {
                if (f.GetValue(obj) != null || f.FieldType.IsValueType) continue;
                var t = f.FieldType;
                object v = null;
                if (t == typeof(string)) v = "";
                else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                else if (!typeof(Object).IsAssignableFrom(t) && SerializableType(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                {
                    v = Activator.CreateInstance(t, true);
                    FillSerializedDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(obj, v);
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            if (v is Delegate || depth > 10) return Skip;
            if (t.IsArray)
            {
                var a = (Array)v;
                if (a.Rank != 1) return Skip;
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var e = a.GetValue(i); var c = CopyValue(e, map, depth + 1); na.SetValue(c == Skip ? e : c, i); }
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var c = CopyValue(e, map, depth + 1); nl.Add(c == Skip ? e : c); }
                return nl;
            }
            if (t.IsValueType)
            {
                if (IsEngineType(t) || IsSystemType(t)) return v;
                object boxed = v;
                CopyFields(v, boxed, map, depth + 1);
                return boxed;
            }
            if (IsSystemType(t) || !(IsEngineType(t) || (t.Attributes & TypeAttributes.Serializable) != 0)) return Skip;
            var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth, Type stop = null)
        {
            foreach (var f in CopiedFields(src.GetType(), stop))
            {
                var c = CopyValue(f.GetValue(src), map, depth);
                if (c != Skip) f.SetValue(dst, c);
            }
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name, src.transform_.GetType(), false);
            g.activeSelf_ = src.activeSelf_; g.layer = src.layer; g.tag_ = src.tag_;
            map[src] = g; map[src.transform_] = g.transform_;
            var st = src.transform_; var dt = g.transform_;
            dt.localPosition_ = st.localPosition_; dt.localRotation_ = st.localRotation_; dt.localScale_ = st.localScale_;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)n).enabled_ = b.enabled_;
                g.Attach(n);
                map[c] = n;
            }
            foreach (var ch in st.children)
            {
                var cg = CloneTree(ch.gameObject, map);
                cg.transform_.parent_ = dt;
                dt.children.Add(cg.transform_);
            }
            return g;
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject_;
            if (srcGo == null)
            {
                var copy = original.CopyWithNewId();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = null;
            Batch(() =>
            {
                root = CloneTree(srcGo, map);
                foreach (var kv in map.ToArray())
                {
                    if (kv.Key is Transform st) CopyFields(st, kv.Value, map, 0, typeof(Transform));
                    else if (kv.Key is Component sc) CopyFields(sc, kv.Value, map, 0);
                }
                root.name = srcGo.name + "(Clone)";
                var rt = root.transform_;
                var srcT = srcGo.transform_;
                if (parent != null)
                {
                    rt.parent_ = parent;
                    parent.children.Add(rt);
                    root.SetSceneRecursive(parent.gameObject_.sceneHandle);
                    if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot.Value; }
                    else if (worldStays) { rt.position = srcT.position; rt.rotation = srcT.rotation; }
                }
                else if (pos.HasValue) { rt.localPosition_ = pos.Value; rt.localRotation = rot.Value; }
                else if (srcT.parent_ != null) { rt.localPosition_ = srcT.position; rt.localRotation = srcT.rotation; }
                foreach (var v in map.Values) if (v is Component c && !(c is Transform)) Activate(c);
            });
            return map[original];
        }
    }
}
