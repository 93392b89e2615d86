// Stand-in for the Unity engine's player loop, with the stand-in's own host API (Player): not the engine,
// just enough for the TV console's scripts to run.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>Loads a scene, runs its frames and takes the typed commands that stand in for input devices and the Inspector.</summary>
    public static class Player
    {
        /// <summary>Paths the tests point at their own copies; null means the defaults.</summary>
        public static string DataPath { get; set; }
        public static string PersistentDataPath { get; set; }
        public static bool HasQuit { get; private set; }

        internal static readonly List<Transform> Roots = new();
        static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<Coroutine> routines = new();
        static readonly MainThread mainThread = new();
        static bool loading, quitting;

        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly RuntimeInitializeLoadType[] BeforeScene =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad,
        };

        /// <summary>Runs the scripts' [RuntimeInitializeOnLoadMethod]s around the scene's build, then wakes its active
        /// behaviours in [DefaultExecutionOrder] order. Binds the main thread to the calling thread.</summary>
        public static void Load(Assembly scripts, Action build)
        {
            mainThread.Bind();
            Time.Reset();
            HasQuit = quitting = false;
            var inits = Types(scripts)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (method: m, when: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType))
                .Where(m => m.when != null).ToList();
            foreach (var when in BeforeScene)
                foreach (var init in inits.Where(i => i.when == when)) Call(init.method, null);
            loading = true;
            try { build?.Invoke(); }
            finally { loading = false; }
            foreach (var b in Ordered(Everything(true).OfType<MonoBehaviour>())) Refresh(b);
            foreach (var init in inits.Where(i => i.when == RuntimeInitializeLoadType.AfterSceneLoad)) Call(init.method, null);
        }

        /// <summary>Frames at about 60 a second until Application.Quit. Each line of input is a command run on the frame loop;
        /// the end of input quits.</summary>
        public static void Run(TextReader input)
        {
            var reader = new Thread(() =>
            {
                try { for (string line; (line = input.ReadLine()) != null;) { var l = line; mainThread.Post(_ => Command(l), null); } }
                catch (Exception e) { Debug.LogException(e); }
                mainThread.Post(_ => Application.Quit(), null);
            }) { IsBackground = true, Name = "Typed commands" };
            reader.Start();
            var clock = Stopwatch.StartNew();
            var last = 0.0;
            while (!HasQuit)
            {
                var now = clock.Elapsed.TotalSeconds;
                Step((float)(now - last));
                last = now;
                var rest = 1 / 60.0 - (clock.Elapsed.TotalSeconds - now);
                if (rest > 0) Thread.Sleep(TimeSpan.FromSeconds(rest));
            }
        }

        /// <summary>One frame: time, queued continuations, Start, Update, coroutines. False once the player has quit.</summary>
        public static bool Step(float deltaTime)
        {
            if (HasQuit) return false;
            Time.Advance(deltaTime);
            mainThread.RunQueued();
            behaviours.RemoveAll(b => b.destroyed);
            var now = Ordered(behaviours).ToList();
            // A coroutine started in this frame's Start or Update waits for the next frame at its first yield.
            var waiting = routines.ToList();
            foreach (var b in now)
                if (b.on && !b.started && !b.destroyed && !HasQuit) { b.started = true; Call(b, "Start"); }
            // Only Start and Update are sent each frame; unlike Unity, no FixedUpdate or
            // LateUpdate is ever called, so code a script puts in those methods never runs here.
            foreach (var b in now)
                if (b.on && b.started && !b.destroyed && !HasQuit) Call(b, "Update");
            foreach (var c in waiting)
                if (!c.done && !HasQuit)
                {
                    if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) c.done = true;
                    else Resume(c);
                }
            routines.RemoveAll(c => c.done);
            return !HasQuit;
        }

        /// <summary>Runs one typed command on the calling (main) thread, prints its report and returns it.</summary>
        public static string Command(string line)
        {
            string report;
            try { report = Commands.Run((line ?? "").Trim()); }
            catch (Exception e)
            {
                Debug.LogException(e);
                report = $"The command failed: {e.Message}";
            }
            if (report.Length > 0) Console.WriteLine(report);
            return report;
        }

        /// <summary>Tears the scene down without quitting and forgets every static the stand-in keeps.</summary>
        public static void Unload()
        {
            TearDown();
            Roots.Clear();
            behaviours.Clear();
            routines.Clear();
            mainThread.Clear();
            SynchronizationContext.SetSynchronizationContext(null);
            PlayerPrefs.Forget();
            Resources.Forget();
            Sentry.Unity.SentrySdk.Close();
            EventSystem.current = null;
            AudioListener.volume = 1;
            Screen.Reset();
            Time.Reset();
            HasQuit = quitting = false;
        }

        internal static void Quit()
        {
            if (quitting || HasQuit) return;
            quitting = true;
            foreach (var b in Ordered(behaviours.Where(b => b.on).ToList())) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            Application.RaiseQuitting();
            TearDown();
            HasQuit = true;
        }

        static void TearDown()
        {
            foreach (var root in Roots.ToList()) Destroy(root.gameObject);
        }

        // --- The lifecycle ---

        internal static void Added(Component c)
        {
            if (c is not MonoBehaviour b) return;
            behaviours.Add(b);
            Refresh(b);
        }

        internal static void Refresh(GameObject g)
        {
            foreach (var b in Tree(g, true).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList()) Refresh(b);
        }

        /// <summary>Brings a behaviour to where its object's activation and its own enabled flag put it: the first
        /// activation wakes it (Awake), then OnEnable; a deactivation or disabling runs OnDisable.</summary>
        internal static void Refresh(MonoBehaviour b)
        {
            if (loading || b.destroyed) return;
            if (!b.awake && b.gameObject.activeInHierarchy)
            {
                b.awake = true;
                Call(b, "Awake");
            }
            var live = b.awake && b.isActiveAndEnabled;
            if (live && !b.on) { b.on = true; Call(b, "OnEnable"); }
            else if (!live && b.on) { b.on = false; Call(b, "OnDisable"); }
        }

        /// <summary>
        /// Destruction takes effect at once, as with Unity's DestroyImmediate: the flags,
        /// OnDisable, OnDestroy and the removal from the hierarchy all happen before this returns.
        /// Unity's Object.Destroy instead delays the actual destruction until after the current
        /// Update loop.
        /// </summary>
        internal static void Destroy(Object o)
        {
            switch (o)
            {
                case GameObject g:
                    var tree = Tree(g, true).ToList();
                    var scripts = tree.SelectMany(x => x.components.OfType<MonoBehaviour>()).ToList();
                    tree.ForEach(x => x.destroyed = true);
                    foreach (var b in scripts) if (b.on) { b.on = false; Call(b, "OnDisable"); }
                    foreach (var b in scripts) if (b.awake) Call(b, "OnDestroy");
                    foreach (var x in tree) x.components.ForEach(c => c.destroyed = true);
                    Siblings(g.transform.parentTransform).Remove(g.transform);
                    break;
                case Transform:
                    Debug.LogError("A Transform can't be destroyed on its own; destroy its GameObject.");
                    break;
                case Component c:
                    if (c is MonoBehaviour m)
                    {
                        if (m.on) { m.on = false; Call(m, "OnDisable"); }
                        if (m.awake) Call(m, "OnDestroy");
                    }
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, routine = routine };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                c.done = true;
                return c;
            }
            Resume(c);
            if (!c.done) routines.Add(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner) => routines.ForEach(c => c.done |= c.owner == owner);

        /// <summary>Whatever a coroutine yields, it waits one frame.</summary>
        static void Resume(Coroutine c)
        {
            // Because of this, a yielded WaitForSeconds, WaitForEndOfFrame or nested coroutine
            // gives only a one-frame pause. Unity waits for the yielded instruction's time, or for
            // the nested coroutine, to finish.
            try { c.done = !c.routine.MoveNext(); }
            catch (Exception e) { c.done = true; Debug.LogException(e); }
        }

        static readonly ConcurrentDictionary<(Type, string), MethodInfo> messages = new();
        static readonly ConcurrentDictionary<Type, int> orders = new();

        /// <summary>
        /// Only parameterless methods are looked up, and Call below drops whatever the invoked
        /// method returns. So a Start declared as IEnumerator gives an iterator that is never
        /// stepped and its body never runs, unlike Unity, which runs such a Start as a coroutine.
        /// </summary>
        static void Call(MonoBehaviour b, string message)
        {
            var method = messages.GetOrAdd((b.GetType(), message), key =>
            {
                for (var t = key.Item1; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    if (t.GetMethod(key.Item2, Any, null, Type.EmptyTypes, null) is { } m) return m;
                return null;
            });
            if (method != null) Call(method, b);
        }

        /// <summary>An exception from a script is logged and the player goes on, as in the engine.</summary>
        static void Call(MethodInfo method, object target)
        {
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static IEnumerable<MonoBehaviour> Ordered(IEnumerable<MonoBehaviour> list) =>
            list.OrderBy(b => orders.GetOrAdd(b.GetType(), t => t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0));

        static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        // --- The hierarchy ---

        internal static List<Transform> Siblings(Transform parent) => parent == null ? Roots : parent.children;

        /// <summary>The object and everything under it, top to bottom; inactive branches only when asked.</summary>
        internal static IEnumerable<GameObject> Tree(GameObject g, bool includeInactive)
        {
            if (g.destroyed || !includeInactive && !g.activeInHierarchy) yield break;
            yield return g;
            foreach (var child in g.transform.children.ToList())
                foreach (var x in Tree(child.gameObject, includeInactive)) yield return x;
        }

        internal static IEnumerable<GameObject> Objects(bool includeInactive) =>
            Roots.ToList().SelectMany(r => Tree(r.gameObject, includeInactive));

        /// <summary>Every object and component of the scene, in hierarchy order.</summary>
        internal static IEnumerable<Object> Everything(bool includeInactive) =>
            Objects(includeInactive).SelectMany(g => g.components.Where(c => !c.destroyed).Prepend<Object>(g));

        /// <summary>A copy of an object with its children, components and serialized fields; references inside the copied
        /// tree point at the copies, and its events start without the original's runtime listeners.</summary>
        internal static T Clone<T>(T original, Transform parent) where T : Object
        {
            var source = original switch { GameObject g => g, Component c => c.gameObject, _ => null };
            if (source == null)
            {
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                // A copied object that is not a GameObject or component keeps the original's name
                // unchanged here, whereas Unity's Instantiate appends (Clone) to it as well.
                copy.name = original.name;
                CopyFields(original, copy, new Dictionary<Object, Object>());
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var wasLoading = loading;
            loading = true;
            GameObject root;
            try
            {
                root = CopyTree(source, map);
                root.name = source.name + "(Clone)";
                root.transform.SetParent(parent, false);
                foreach (var (from, to) in map) if (from is Component) CopyFields(from, to, map);
            }
            finally { loading = wasLoading; }
            Refresh(root);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                var made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.gameObject = copy;
                copy.components.Add(made);
                if (made is MonoBehaviour b) behaviours.Add(b);
                map[c] = made;
            }
            foreach (var child in source.transform.children.Where(t => !t.destroyed))
                CopyTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(Object) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(Any))
                {
                    var engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
                    var serialized = engine || (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly;
                    if (!serialized || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    var value = f.GetValue(from);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) value = mapped;
                    // Each value is assigned as it is, so a serialized list, array or
                    // [Serializable] class instance ends up shared by the original and the copy.
                    // Unity's Instantiate gives the copy its own deserialized instances of such
                    // fields.
                    f.SetValue(to, value);
                }
        }

        /// <summary>The main thread's queue: awaits, the typed commands and async void failures come back through it.</summary>
        sealed class MainThread : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback work, object state)> queue = new();
            int thread = -1;

            public void Bind()
            {
                thread = Environment.CurrentManagedThreadId;
                SetSynchronizationContext(this);
            }

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == thread) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Post(s => { try { d(s); } finally { done.Set(); } }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was queued before this frame; what those queue in turn waits for the next.</summary>
            public void RunQueued()
            {
                for (var n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try { item.work(item.state); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }

            public void Clear() => queue.Clear();
        }

        internal static void Post(Action action) => mainThread.Post(_ => action(), null);

        /// <summary>The typed commands: the stand-in's input devices and Inspector.</summary>
        static class Commands
        {
            public static string Run(string line)
            {
                if (line.Length == 0) return "";
                var space = line.IndexOf(' ');
                var verb = space < 0 ? line : line[..space];
                var rest = space < 0 ? "" : line[(space + 1)..].Trim();
                switch (verb)
                {
                    case "click":
                    {
                        var button = Find<Button>(rest, out var why);
                        if (button == null) return why;
                        button.onClick.Invoke();
                        return $"Clicked {rest}.";
                    }
                    case "slide":
                    {
                        var at = rest.LastIndexOf(' ');
                        if (at < 0 || !float.TryParse(rest[(at + 1)..], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                            return "Nothing happened: slide takes a slider's name and a number, as in: slide TimeSlider 4";
                        var name = rest[..at].Trim();
                        var slider = Find<Slider>(name, out var why);
                        if (slider == null) return why;
                        slider.value = value;
                        return $"{name} is at {slider.value.ToString(CultureInfo.InvariantCulture)}.";
                    }
                    case "toggle":
                    {
                        var toggle = Find<Toggle>(rest, out var why);
                        if (toggle == null) return why;
                        toggle.isOn = !toggle.isOn;
                        return $"{rest} is {(toggle.isOn ? "on" : "off")}.";
                    }
                    case "call": return Call(rest);
                    case "show": return Show();
                    case "quit":
                        Application.Quit();
                        return "Quit.";
                    default:
                        return $"Nothing happened: \"{verb}\" is not a command. The commands are click NAME, slide NAME VALUE, toggle NAME, call COMPONENT MEMBER [ARGS], show and quit.";
                }
            }

            static T Find<T>(string name, out string why) where T : Selectable
            {
                var kind = typeof(T).Name.ToLowerInvariant();
                var named = Objects(true).Where(g => g.name == name).Select(g => g.GetComponent<T>()).Where(c => c != null).ToList();
                var shown = named.Where(c => c.isActiveAndEnabled).ToList();
                var usable = shown.FirstOrDefault(c => c.IsInteractable());
                why = named.Count == 0 ? $"Nothing happened: there is no {kind} named \"{name}\"."
                    : shown.Count == 0 ? $"Nothing happened: the {kind} \"{name}\" is not showing."
                    : usable == null ? $"Nothing happened: the {kind} \"{name}\" is not interactable." : null;
                return usable;
            }

            /// <summary>Every active text, top to bottom, with its object's name; tags are left out as the screen would.</summary>
            static string Show()
            {
                var lines = Objects(false).SelectMany(g => g.components.OfType<TMP_Text>())
                    .Where(t => t.isActiveAndEnabled)
                    .Select(t => (t.name, text: t.VisibleText.Trim()))
                    .Where(t => t.text.Length > 0)
                    .Select(t => $"{t.name}: {t.text.Replace("\r", "").Replace("\n", " | ")}")
                    .ToList();
                return lines.Count > 0 ? string.Join("\n", lines) : "No text is showing.";
            }

            /// <summary>What the Inspector offers: a public method with its arguments from text, or a public property.</summary>
            static string Call(string rest)
            {
                var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2) return "Nothing happened: call takes a component's type and a member, as in: call GameController AddFakePlayer";
                var target = Everything(true).OfType<Component>().FirstOrDefault(c => c.GetType().Name == words[0]);
                if (target == null) return $"Nothing happened: there is no {words[0]} in the scene.";
                var type = target.GetType();
                var args = words[2..];
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public)
                             .Where(m => m.Name == words[1] && !m.IsSpecialName && !m.ContainsGenericParameters)
                             .OrderByDescending(m => m.GetParameters().Length))
                {
                    var ps = method.GetParameters();
                    var given = args;
                    // The rest of the line fills a last string parameter, so an answer may hold spaces.
                    if (ps.Length > 0 && given.Length > ps.Length && ps[^1].ParameterType == typeof(string))
                        given = given[..(ps.Length - 1)].Append(string.Join(' ', given[(ps.Length - 1)..])).ToArray();
                    if (given.Length > ps.Length || given.Length < ps.Count(p => !p.IsOptional)) continue;
                    object[] values;
                    try { values = ps.Select((p, i) => i < given.Length ? Convert(given[i], p.ParameterType) : p.DefaultValue).ToArray(); }
                    catch (Exception) { return $"Nothing happened: {type.Name}.{method.Name} takes ({string.Join(", ", ps.Select(p => p.ParameterType.Name + " " + p.Name))})."; }
                    object result;
                    try { result = method.Invoke(target, values); }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                        return $"{type.Name}.{method.Name} failed: {e.InnerException?.Message}";
                    }
                    return method.ReturnType == typeof(void) || result is System.Threading.Tasks.Task or Awaitable
                        ? $"Called {type.Name}.{method.Name}." : Print(result);
                }
                var property = type.GetProperty(words[1], BindingFlags.Instance | BindingFlags.Public);
                if (property == null)
                    return $"Nothing happened: {type.Name} has no public method {words[1]} taking {args.Length} argument(s), nor such a property.";
                if (args.Length > 0)
                {
                    if (property.SetMethod is not { IsPublic: true }) return $"Nothing happened: {type.Name}.{property.Name} can't be set.";
                    try { property.SetValue(target, Convert(string.Join(' ', args), property.PropertyType)); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return $"Setting {type.Name}.{property.Name} failed: {e.InnerException?.Message}"; }
                    catch (Exception) { return $"Nothing happened: {type.Name}.{property.Name} takes a {property.PropertyType.Name}."; }
                }
                return $"{type.Name}.{property.Name} = {Print(property.GetValue(target))}";
            }

            static object Convert(string text, Type type)
            {
                type = Nullable.GetUnderlyingType(type) ?? type;
                if (type == typeof(string)) return text;
                if (type.IsEnum) return Enum.Parse(type, text, true);
                return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }

            static string Print(object value) => value switch
            {
                null => "null",
                string s => s,
                IEnumerable items => string.Join("\n", items.Cast<object>().Select(Print)),
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
        }
    }

    /// <summary>What can be awaited in a script: an async method's return type, and the next frame.</summary>
    [System.Runtime.CompilerServices.AsyncMethodBuilder(typeof(AwaitableMethodBuilder))]
    public class Awaitable
    {
        internal readonly System.Threading.Tasks.Task task;
        internal Awaitable(System.Threading.Tasks.Task task) => this.task = task;
        public bool IsCompleted => task.IsCompleted;
        public System.Runtime.CompilerServices.TaskAwaiter GetAwaiter() => task.GetAwaiter();

        /// <summary>Completes at the next frame, on the main thread.</summary>
        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default)
        {
            // The cancellation token is ignored, and the task always completes at the next frame;
            // Unity's NextFrameAsync ends in an OperationCanceledException once its token is
            // cancelled.
            var next = new System.Threading.Tasks.TaskCompletionSource();
            Player.Post(() => next.TrySetResult());
            return new Awaitable(next.Task);
        }
    }

    [System.Runtime.CompilerServices.AsyncMethodBuilder(typeof(AwaitableMethodBuilder<>))]
    public class Awaitable<T>
    {
        internal readonly System.Threading.Tasks.Task<T> task;
        internal Awaitable(System.Threading.Tasks.Task<T> task) => this.task = task;
        public bool IsCompleted => task.IsCompleted;
        public System.Runtime.CompilerServices.TaskAwaiter<T> GetAwaiter() => task.GetAwaiter();
    }

    /// <summary>Lets `async Awaitable` methods be written; the work is the framework's task builder's.</summary>
    public struct AwaitableMethodBuilder
    {
        System.Runtime.CompilerServices.AsyncTaskMethodBuilder builder;
        public static AwaitableMethodBuilder Create() => new() { builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder.Create() };
        public Awaitable Task => new(builder.Task);
        public void Start<S>(ref S machine) where S : System.Runtime.CompilerServices.IAsyncStateMachine => builder.Start(ref machine);
        public void SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine machine) => builder.SetStateMachine(machine);
        public void SetResult() => builder.SetResult();
        public void SetException(Exception e) => builder.SetException(e);
        public void AwaitOnCompleted<A, S>(ref A awaiter, ref S machine)
            where A : System.Runtime.CompilerServices.INotifyCompletion where S : System.Runtime.CompilerServices.IAsyncStateMachine =>
            builder.AwaitOnCompleted(ref awaiter, ref machine);
        public void AwaitUnsafeOnCompleted<A, S>(ref A awaiter, ref S machine)
            where A : System.Runtime.CompilerServices.ICriticalNotifyCompletion where S : System.Runtime.CompilerServices.IAsyncStateMachine =>
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
    }

    public struct AwaitableMethodBuilder<T>
    {
        System.Runtime.CompilerServices.AsyncTaskMethodBuilder<T> builder;
        public static AwaitableMethodBuilder<T> Create() => new() { builder = System.Runtime.CompilerServices.AsyncTaskMethodBuilder<T>.Create() };
        public Awaitable<T> Task => new(builder.Task);
        public void Start<S>(ref S machine) where S : System.Runtime.CompilerServices.IAsyncStateMachine => builder.Start(ref machine);
        public void SetStateMachine(System.Runtime.CompilerServices.IAsyncStateMachine machine) => builder.SetStateMachine(machine);
        public void SetResult(T result) => builder.SetResult(result);
        public void SetException(Exception e) => builder.SetException(e);
        public void AwaitOnCompleted<A, S>(ref A awaiter, ref S machine)
            where A : System.Runtime.CompilerServices.INotifyCompletion where S : System.Runtime.CompilerServices.IAsyncStateMachine =>
            builder.AwaitOnCompleted(ref awaiter, ref machine);
        public void AwaitUnsafeOnCompleted<A, S>(ref A awaiter, ref S machine)
            where A : System.Runtime.CompilerServices.ICriticalNotifyCompletion where S : System.Runtime.CompilerServices.IAsyncStateMachine =>
            builder.AwaitUnsafeOnCompleted(ref awaiter, ref machine);
    }
}
