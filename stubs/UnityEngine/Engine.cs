// Stand-in for Unity's engine (UnityEngine): the frame loop, life cycle messages, scenes, copying, time, logging and PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Runs a simulated Unity frame loop. Frame advances time and input, starts queued scripts,
    /// then runs Update, coroutines, navigation agents, LateUpdate, animators and OnGUI, and ends
    /// with timed destroys and pending scene loads. Script messages are found by reflection and
    /// cached by type, name and whether an argument is passed. Components created inside Build or
    /// Clone wait for Awake until the outermost call ends, so the whole tree exists first. Clone
    /// copies serialized fields and redirects references into the copied tree.
    /// </summary>
    public static class Engine
    {
        public static float FixedStep = 1 / 30f;
        public static bool QuitRequested;
        public static event Action NetworkStep;
        public static event Action Resetting;

        static readonly Dictionary<string, (int index, Action build)> scenes = new Dictionary<string, (int, Action)>();
        internal static List<GameObject> live = new List<GameObject>(), prefabs = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        static List<Component> pendingAwake = new List<Component>();
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static List<AsyncOperation> loads = new List<AsyncOperation>();
        static string loadName;
        static int defer, prefabDepth;
        internal static string sceneName = "";
        internal static int sceneIndex = -1;
        internal static bool buildingScene;
        internal static uint sceneObjects;

        public static void RegisterScene(string name, int buildIndex, Action build) => scenes[name] = (buildIndex, build);
        public static IDisposable Prefabs() { prefabDepth++; return new Scope(); }
        class Scope : IDisposable { bool done; public void Dispose() { if (!done) prefabDepth--; done = true; } }
        public static void Build(Action build) { defer++; try { build(); } finally { EndDefer(); } }
        static void EndDefer()
        {
            if (--defer > 0) return;
            var l = pendingAwake; pendingAwake = new List<Component>();
            foreach (var c in l) TryAwake(c);
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }
        public static void Frame()
        {
            Time.Advance();
            Input.Apply();
            var q = startQueue; startQueue = new List<MonoBehaviour>();
            foreach (var mb in q)
            {
                if (mb.destroyed) continue;
                if (!mb.isActiveAndEnabled) { startQueue.Add(mb); continue; }
                mb.started = true;
                if (Message(mb, "Start") is IEnumerator e) StartCo(mb, e);
            }
            Raise(NetworkStep);
            // No FixedUpdate pass is ever run here, unlike Unity, which calls FixedUpdate on its
            // fixed timestep.
            Each("Update");
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed || !co.owner.go.activeInHierarchy) co.done = true;
                else if (co.frame < Time.frameCount && Ready(co)) Step(co);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var a in Active<NavMeshAgent>()) if (a.enabled) a.Step();
            Each("LateUpdate");
            // Animators step after LateUpdate, whereas Unity evaluates animation before
            // LateUpdate, so LateUpdate here still sees positions from before this frame's root
            // motion.
            foreach (var a in Active<Animator>()) if (a.enabled && !a.destroyed) a.Step();
            GUI.Begin();
            Each("OnGUI");
            GUI.End();
            Raise(NetworkStep);
            while (destroyQueue.Any(x => x.time <= Time.time))
            {
                var due = destroyQueue.Where(x => x.time <= Time.time).ToList();
                destroyQueue.RemoveAll(x => x.time <= Time.time);
                foreach (var d in due) DestroyNow(d.obj);
            }
            if (loadName != null) { var n = loadName; loadName = null; LoadNow(n); }
            foreach (var op in loads.ToArray())
            {
                // Progress rises a fixed 0.25 per frame and the scene is built once it reaches 1,
                // unlike Unity, where load time depends on the scene.
                op.progress = Math.Min(1, op.progress + 0.25f);
                if (op.progress < 1) continue;
                loads.Remove(op); LoadNow(op.scene); op.isDone = true;
            }
        }

        public static void Quit()
        {
            foreach (var mb in Behaviours(true)) Message(mb, "OnApplicationQuit");
            foreach (var go in live.ToArray()) if (go.tr.parentT is null) DestroyNow(go);
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            Raise(Resetting);
            foreach (var go in live.Concat(prefabs)) { go.destroyed = true; foreach (var c in go.comps) c.destroyed = true; }
            live.Clear(); prefabs.Clear(); coroutines.Clear(); pendingAwake.Clear(); startQueue.Clear(); destroyQueue.Clear(); loads.Clear();
            loadName = null; defer = prefabDepth = 0; sceneName = ""; sceneIndex = -1; QuitRequested = false;
            Time.Reset(); Input.Reset(); GUI.Reset(); PlayerPrefs.Reset(); AudioListener.volume = 1;
        }

        static void Raise(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList()) try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Register(GameObject go) { if (prefabDepth > 0) { go.prefab = true; prefabs.Add(go); } else live.Add(go); }
        internal static void Created(Component c)
        {
            if (c.go.prefab || c.awoken) return;
            if (defer > 0) pendingAwake.Add(c); else TryAwake(c);
        }
        static void TryAwake(Component c)
        {
            if (c.awoken || c.destroyed || c.go.prefab || !c.go.activeInHierarchy) return;
            c.awoken = true;
            if (c is MonoBehaviour mb) { Message(mb, "Awake"); startQueue.Add(mb); }
        }
        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now || go.prefab) return;
            if (now) { var l = new List<Component>(); go.Collect(l, false, false); foreach (var c in l) Created(c); }
            else foreach (var co in coroutines) if (!co.owner.go.activeInHierarchy) co.done = true;
        }
        internal static List<T> Active<T>() where T : Component
        {
            var r = new List<T>();
            foreach (var go in live) if (!go.destroyed && go.activeInHierarchy) foreach (var c in go.comps) if (c is T t) r.Add(t);
            return r;
        }
        static List<MonoBehaviour> Behaviours(bool all) => Active<MonoBehaviour>().Where(m => m.awoken && (all || m.started && m.enabled)).ToList();
        static void Each(string name)
        {
            foreach (var mb in Behaviours(false)) if (!mb.destroyed && mb.isActiveAndEnabled) Message(mb, name);
        }
        internal static IEnumerable<Object> FindAll(Type t)
        {
            foreach (var go in live.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (t.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.comps.ToArray()) if (t.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void DestroyLater(Object o, float t) { if (!(o is null) && !o.destroyed) destroyQueue.Add((o, Time.time + t)); }
        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var c in go.comps.ToArray()) DestroyComponent(c);
                foreach (var ch in go.tr.children.ToArray()) DestroyNow(ch.go);
                go.destroyed = true;
                go.tr.parentT?.children.Remove(go.tr);
                live.Remove(go); prefabs.Remove(go);
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c) { DestroyComponent(c); c.go.comps.Remove(c); }
            else o.destroyed = true;
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.awoken && c is MonoBehaviour mb) Message(mb, "OnDestroy");
            c.destroyed = true;
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();
        internal static MethodInfo Method(Type t, string name, bool arg)
        {
            if (methods.TryGetValue((t, name, arg), out var m)) return m;
            for (var b = t; m == null && b != null && b != typeof(MonoBehaviour); b = b.BaseType)
                foreach (var c in b.GetMethods(All | BindingFlags.DeclaredOnly))
                {
                    int n = c.GetParameters().Length;
                    if (c.Name == name && n <= 1 && (m == null || (n == 1) == arg)) m = c;
                }
            return methods[(t, name, arg)] = m;
        }
        internal static object Message(Component c, string name, object arg = null)
        {
            var m = Method(c.GetType(), name, arg != null);
            return m == null ? null : Call(c, m, arg);
        }
        static object Call(object target, MethodInfo m, object arg)
        {
            try
            {
                var ps = m.GetParameters();
                return m.Invoke(target, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }
        internal static void Send(GameObject go, string name, object value, bool require)
        {
            bool any = false;
            if (go.activeInHierarchy)
                foreach (var c in go.comps.ToArray())
                {
                    var m = c is MonoBehaviour ? Method(c.GetType(), name, value != null) : null;
                    if (m != null) { any = true; Call(c, m, value); }
                }
            if (!any && require) Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        internal static Coroutine StartCo(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            if (!owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because '" + owner.name + "' is inactive!");
                co.done = true; return co;
            }
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }
        static void Step(Coroutine co)
        {
            co.frame = Time.frameCount;
            while (true)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); if (co.stack.Count == 0) { co.done = true; return; } continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.wait = y;
                if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
                return;
            }
        }
        static bool Ready(Coroutine co) => co.wait switch
        {
            WaitForSeconds _ => Time.time >= co.until,
            AsyncOperation op => op.isDone,
            Coroutine c => c.done,
            _ => true
        };

        internal static void RequestLoad(string name) => loadName = name;
        internal static AsyncOperation RequestLoadAsync(string name) { var op = new AsyncOperation { scene = name }; loads.Add(op); return op; }
        internal static string SceneName(int index) => scenes.FirstOrDefault(s => s.Value.index == index).Key ?? "#" + index;
        static void LoadNow(string name)
        {
            if (!scenes.TryGetValue(name, out var s)) { Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings"); return; }
            foreach (var go in live.ToArray()) if (!go.destroyed && go.tr.parentT is null && !go.keep) DestroyNow(go);
            sceneName = name; sceneIndex = s.index; sceneObjects = 0; buildingScene = true;
            try { Build(s.build); } catch (Exception e) { Debug.LogException(e); }
            buildingScene = false;
            foreach (var mb in Behaviours(true)) if (!mb.destroyed) Message(mb, "OnLevelWasLoaded", s.index);
        }

        internal static Object Clone(Object orig, Vector3? pos, Quaternion rot)
        {
            if (orig is null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = orig as GameObject ?? (orig as Component)?.go;
            if (src is null) { var o = orig.ShallowCopy(); o.destroyed = false; o.objName = orig.objName + "(Clone)"; return o; }
            var map = new Dictionary<Object, Object>();
            Vector3 wp = src.tr.position; Quaternion wr = src.tr.rotation;
            defer++;
            try
            {
                var root = CopyTree(src, map);
                foreach (var kv in map) if (kv.Key is Component c) CopyFields(c, kv.Value, map, 0);
                root.objName = src.objName + "(Clone)";
                root.tr.lp = pos ?? wp; root.tr.lr = pos.HasValue ? rot : wr;
                return map[orig];
            }
            finally { EndDefer(); }
        }
        static GameObject CopyTree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.objName) { tag = s.tag, layer = s.layer, active = s.active };
            if (s.tr is RectTransform) g.AddComponent(typeof(RectTransform));
            map[s] = g; map[s.tr] = g.tr;
            foreach (var c in s.comps.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n); map[c] = n; Created(n);
            }
            foreach (var ch in s.tr.children)
            {
                var cg = CopyTree(ch.go, map);
                cg.tr.parentT = g.tr; g.tr.children.Add(cg.tr);
            }
            return g;
        }
        static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly && (t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI" || t.Namespace == "UnityEngine.EventSystems");
        static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(All | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (IsEngine(t) || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }
        static void CopyFields(object s, object d, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Serialized(s.GetType()))
            {
                var v = CopyValue(f.GetValue(s), map, depth, out bool skip);
                if (!skip) f.SetValue(d, v);
            }
        }
        static bool DeepClass(Type t) => !t.IsValueType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly
            && (t.IsDefined(typeof(SerializableAttribute), false) || typeof(StateMachineBehaviour).IsAssignableFrom(t));
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth, out bool skip)
        {
            skip = false;
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
            if (v is Events.UnityEventBase e) return e.Copy();
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) { var x = CopyValue(a.GetValue(i), map, depth + 1, out bool sk); r.SetValue(sk ? a.GetValue(i) : x, i); }
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) { var y = CopyValue(x, map, depth + 1, out bool sk); r.Add(sk ? x : y); }
                return r;
            }
            if (t.IsValueType)
            {
                if (IsEngine(t)) return v;
                foreach (var f in t.GetFields(All))
                {
                    var y = CopyValue(f.GetValue(v), map, depth + 1, out bool sk);
                    if (!sk) f.SetValue(v, y);
                }
                return v;
            }
            if (DeepClass(t))
            {
                var r = New(t);
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            skip = true; return null;
        }
        static object New(Type t) => t.GetConstructor(All, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        // As Unity's serializer does for a new script: serialized strings, arrays, lists, events and [Serializable] classes are not null.
        internal static void Fill(object o, int depth)
        {
            if (depth > 4 || IsEngine(o.GetType())) return;
            foreach (var f in Serialized(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) || typeof(Events.UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract)
                    f.SetValue(o, Activator.CreateInstance(t));
                else if (DeepClass(t) && !t.IsAbstract) { var n = New(t); Fill(n, depth + 1); f.SetValue(o, n); }
            }
        }
    }

    public sealed class Time
    {
        static float scale = 1;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
        /// <summary>
        /// Every frame lasts exactly FixedStep times timeScale, 1/30 s at scale 1, unlike Unity,
        /// where deltaTime follows the real time between frames.
        /// </summary>
        internal static void Advance() { frameCount++; deltaTime = Engine.FixedStep * scale; time += deltaTime; }
        internal static void Reset() { scale = 1; deltaTime = time = 0; frameCount = 0; }
    }

    public enum RuntimePlatform { WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public sealed class Application
    {
        /// <summary>
        /// Settable and Android by default, unlike Unity, where platform is read-only and reports
        /// the platform actually running.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static void LoadLevel(string name) => SceneManagement.SceneManager.LoadScene(name);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public sealed class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        /// <summary>
        /// Prints only the exception type, message and first non-system method, unlike Unity, which
        /// logs the full stack trace.
        /// </summary>
        public static void LogException(Exception e)
        {
            var fs = new System.Diagnostics.StackTrace(e, false).GetFrames().Select(f => f.GetMethod()).Where(x => x != null).ToList();
            var m = fs.FirstOrDefault(x => x.DeclaringType?.Assembly != typeof(object).Assembly) ?? fs.FirstOrDefault();
            LogError(e.GetType().Name + ": " + e.Message + (m == null ? "" : " (at " + m.DeclaringType?.Name + "." + m.Name + ")"));
        }
    }

    public sealed class PlayerPrefs
    {
        /// <summary>
        /// Values live in a text file of tab-separated lines holding type, escaped key and value,
        /// unlike Unity, which uses each platform's own storage.
        /// </summary>
        static string path = "game.prefs";
        static Dictionary<string, object> data;
        public static string FilePath { get => path; set { path = value; data = null; } }
        static Dictionary<string, object> D
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                if (File.Exists(path))
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var p = line.Split('\t');
                        if (p.Length != 3) continue;
                        string k = Uri.UnescapeDataString(p[1]);
                        if (p[0] == "i") data[k] = int.Parse(p[2], CultureInfo.InvariantCulture);
                        else if (p[0] == "f") data[k] = float.Parse(p[2], CultureInfo.InvariantCulture);
                        else data[k] = Uri.UnescapeDataString(p[2]);
                    }
                return data;
            }
        }
        public static void Save()
        {
            if (data == null) return;
            File.WriteAllLines(path, data.Select(kv => kv.Value switch
            {
                int i => "i\t" + Uri.EscapeDataString(kv.Key) + "\t" + i.ToString(CultureInfo.InvariantCulture),
                float f => "f\t" + Uri.EscapeDataString(kv.Key) + "\t" + f.ToString("R", CultureInfo.InvariantCulture),
                _ => "s\t" + Uri.EscapeDataString(kv.Key) + "\t" + Uri.EscapeDataString((string)kv.Value)
            }));
        }
        internal static void Reset() => data = null;
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => D[key] = value;
        public static void SetFloat(string key, float value) => D[key] = value;
        public static void SetString(string key, string value) => D[key] = value ?? "";
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public GameObject[] GetRootGameObjects() => Engine.live.Where(g => !g.destroyed && g.tr.parentT is null && !g.keep).ToArray();
    }

    public class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { name = Engine.sceneName };
        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName);
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestLoad(Engine.SceneName(sceneBuildIndex));
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestLoadAsync(sceneName);
    }
}
