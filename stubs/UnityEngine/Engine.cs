// Stand-in for the Unity engine's player loop, not the real engine: a plain, single-threaded
// frame loop that runs MonoBehaviours (lifecycle, coroutines, Invoke, messages, scenes) the way
// Unity does, so the game's own scripts run unchanged. The start (host/) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Each Step advances Time, then calls Start on behaviours not yet started, then Update, due
    /// coroutines, due Invoke calls, LateUpdate, the Frame event and end-of-frame coroutines. Last
    /// it applies queued destroys and any pending scene load. Objects, Coroutines and Invocations
    /// are shared lists that the scene-object classes fill. The loops walk copies of these lists,
    /// so callbacks may add or remove entries mid-frame. While a scene builder runs, loading is
    /// above zero and Awake and OnEnable are held back until SceneData has filled fields. Unlike
    /// Unity's loop, there is no FixedUpdate, physics or rendering step.
    /// </summary>
    public static class Engine
    {
        /// <summary>Raised once per frame after Update, coroutines and LateUpdate; stand-ins pump their queues here.</summary>
        public static event Action Frame;
        /// <summary>Scene builders by scene name; the start registers one per scene the game loads.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        public static bool QuitRequested;
        public static int FrameCount;
        public static string SceneName = string.Empty;

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> Invocations = new List<Invocation>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static string pendingScene;
        static int loading;
        static readonly List<GameObject> loaded = new List<GameObject>();

        static string dataDir;
        public static string DataDir
        {
            get
            {
                if (dataDir == null)
                {
                    dataDir = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA_DIR") is string d && d.Length > 0 ? d : "UnityData");
                    Directory.CreateDirectory(dataDir);
                }
                return dataDir;
            }
            set { dataDir = value; Directory.CreateDirectory(value); PlayerPrefs.Reload(); }
        }

        /// <summary>Every live GameObject of the scene and of DontDestroyOnLoad, in creation order.</summary>
        public static IEnumerable<GameObject> AllObjects => Objects.ToList();

        /// <summary>Every active MonoBehaviour, in creation order.</summary>
        public static List<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in Objects.ToList())
                if (go && go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        if (c is MonoBehaviour mb && mb) list.Add(mb);
            return list;
        }

        /// <summary>Calls the method by name on every active MonoBehaviour, as SendMessage and PUN's callbacks do.</summary>
        public static void Broadcast(string method, params object[] args)
        {
            foreach (var mb in ActiveBehaviours())
                if (mb && mb.gameObject.activeInHierarchy) Call(mb, method, args);
        }

        /// <summary>Calls a method by name (private included); extra arguments are dropped, missing ones take their defaults.</summary>
        public static bool Call(object target, string method, params object[] args)
        {
            var m = FindMethod(target.GetType(), method, args?.Length ?? 0);
            if (m == null) return false;
            var ps = m.GetParameters();
            var call = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
                call[i] = args != null && i < args.Length ? Convert(args[i], ps[i].ParameterType)
                    : ps[i].HasDefaultValue ? ps[i].DefaultValue : (ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null);
            for (int i = 0; i < ps.Length; i++)
                if (call[i] != null && !ps[i].ParameterType.IsInstanceOfType(call[i]))
                {
                    // As Unity's messages do: a script whose method takes another type is skipped.
                    Debug.LogError("Script error: " + method + "\nThis message parameter has to be of type: " + call[i].GetType().Name + "\nThe message will be ignored.");
                    return false;
                }
            try
            {
                var result = m.Invoke(target, call);
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
            return true;
        }

        public static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; t != null; t = t.BaseType)
            {
                var ms = t.GetMethods(flags | BindingFlags.DeclaredOnly).Where(x => x.Name == name).ToList();
                if (ms.Count == 0) continue;
                return ms.FirstOrDefault(x => x.GetParameters().Length == argCount)
                    ?? ms.Where(x => x.GetParameters().Length <= argCount).OrderByDescending(x => x.GetParameters().Length).FirstOrDefault()
                    ?? ms[0];
            }
            return null;
        }

        /// <summary>Converts a value to a parameter type (numbers, strings, enums, bools).</summary>
        public static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            if (type.IsEnum) return value is string s ? Enum.Parse(type, s) : Enum.ToObject(type, value);
            try { return System.Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture); }
            catch (Exception) { return value; }
        }

        #region frame loop

        /// <summary>Runs one frame of deltaTime seconds (scaled by Time.timeScale).</summary>
        public static void Step(float deltaTime)
        {
            FrameCount++;
            Time.unscaledDeltaTime = deltaTime;
            // deltaTime is not capped here, whereas Unity limits Time.deltaTime to
            // Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += deltaTime;

            foreach (var mb in ActiveBehaviours())
                if (mb && mb.enabled && mb.gameObject.activeInHierarchy && !mb.started)
                {
                    mb.started = true;
                    Magic(mb, "Start");
                }
            foreach (var mb in ActiveBehaviours())
                if (mb && mb.enabled && mb.started && mb.gameObject.activeInHierarchy) Magic(mb, "Update");

            RunCoroutines(false);
            RunInvocations();
            foreach (var mb in ActiveBehaviours())
                if (mb && mb.enabled && mb.started && mb.gameObject.activeInHierarchy) Magic(mb, "LateUpdate");
            try { Frame?.Invoke(); } catch (Exception ex) { Debug.LogException(ex); }
            RunCoroutines(true);
            EndOfFrame();
        }

        internal static void EndOfFrame()
        {
            while (pendingDestroy.Count > 0)
            {
                var list = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
            if (pendingScene != null)
            {
                var name = pendingScene;
                pendingScene = null;
                LoadSceneNow(name);
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (var co in Coroutines.ToList())
            {
                if (co.done || co.waitEndOfFrame != endOfFrame) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.Stop(); continue; }
                if (co.Ready()) co.Resume();
            }
            Coroutines.RemoveAll(c => c.done);
        }

        static void RunInvocations()
        {
            foreach (var inv in Invocations.ToList())
            {
                if (inv.cancelled) continue;
                if (!inv.owner) { inv.cancelled = true; continue; }
                if (Time.time + 1e-5f < inv.at) continue;
                if (inv.repeat > 0) inv.at += inv.repeat; else inv.cancelled = true;
                Call(inv.owner, inv.method);
            }
            Invocations.RemoveAll(i => i.cancelled);
        }

        internal static void Magic(MonoBehaviour mb, string name)
        {
            var m = MagicMethod(mb.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, null);
                // Any lifecycle method that returns IEnumerator is started as a coroutine here,
                // Update and LateUpdate included, whereas Unity rejects Update and LateUpdate as
                // coroutines.
                if (r is IEnumerator e) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        static readonly Dictionary<(Type, string), MethodInfo> magicCache = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo MagicMethod(Type type, string name)
        {
            if (!magicCache.TryGetValue((type, name), out var m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                magicCache[(type, name)] = m;
            }
            return m;
        }

        #endregion

        #region lifecycle

        internal static void Register(GameObject go)
        {
            Objects.Add(go);
            if (loading > 0) loaded.Add(go);
        }

        /// <summary>Awake (once) and OnEnable for each component now active, unless a scene is being built.</summary>
        internal static void Activate(GameObject go)
        {
            if (loading > 0 || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb) Enable(mb);
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (loading > 0 || !mb || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken) { mb.awoken = true; Magic(mb, "Awake"); }
            if (mb.enabled && !mb.isEnabledNow && mb && mb.gameObject.activeInHierarchy) { mb.isEnabledNow = true; Magic(mb, "OnEnable"); }
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (var c in go.components.ToList())
                if (c is MonoBehaviour mb) Disable(mb, true);
        }

        internal static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.isEnabledNow) { mb.isEnabledNow = false; Magic(mb, "OnDisable"); }
            if (stopCoroutines) mb.StopAllCoroutines();
        }

        internal static void QueueDestroy(Object o)
        {
            if (!pendingDestroy.Contains(o)) pendingDestroy.Add(o);
        }

        internal static void DestroyNow(Object o)
        {
            if (o is null || o.destroyed) return;
            if (o is GameObject go)
            {
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                Objects.Remove(go);
            }
            else if (o is Component c)
            {
                // Destroying a Transform destroys its whole GameObject here, whereas Unity refuses
                // and logs an error.
                if (c is Transform) DestroyNow(c.gameObject);
                else { DestroyComponent(c); c.gameObject.components.Remove(c); }
            }
            else o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy) Disable(mb, true);
                mb.StopAllCoroutines();
                mb.CancelInvoke();
                if (mb.awoken) Magic(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        #endregion

        #region scenes

        internal static void RequestScene(string name) => pendingScene = name;

        /// <summary>Destroys every object not under DontDestroyOnLoad, then runs the builder for that scene.</summary>
        public static void LoadSceneNow(string name)
        {
            foreach (var go in Objects.ToList())
                if (go && go.transform.parent == null && !go.dontDestroy) DestroyNow(go);
            SceneName = name;
            // An unknown scene name is noticed only after the current scene's objects are
            // destroyed, whereas Unity reports the error and keeps the current scene.
            if (!SceneBuilders.TryGetValue(name, out var builder))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded: the start has no such scene.");
                return;
            }
            BuildScene(builder);
        }

        /// <summary>Runs a builder the way a scene file loads: the objects are made first, the scene
        /// data stand-in fills their still-null fields, then Awake and OnEnable run in order.</summary>
        public static void BuildScene(Action builder)
        {
            loading++;
            try { builder(); }
            finally { loading--; }
            var made = loaded.ToList();
            if (loading == 0) loaded.Clear();
            foreach (var go in made)
                foreach (var c in go.components.ToList())
                    SceneData.Fill(c);
            foreach (var go in made)
                if (go && go.transform.parent == null) Activate(go);
        }

        /// <summary>Keeps a prefab out of the scene, so Find never sees it; Instantiate makes live copies.</summary>
        public static GameObject MakePrefab(GameObject go)
        {
            foreach (var t in go.transform.Walk())
            {
                Objects.Remove(t.gameObject);
                t.gameObject.isPrefab = true;
            }
            return go;
        }

        /// <summary>Destroys everything, DontDestroyOnLoad included, and clears timers (between tests).</summary>
        public static void Reset()
        {
            foreach (var go in Objects.ToList()) if (go && go.transform.parent == null) DestroyNow(go);
            Objects.Clear(); Coroutines.Clear(); Invocations.Clear(); pendingDestroy.Clear();
            pendingScene = null; QuitRequested = false; Time.timeScale = 1; Time.time = 0;
        }

        #endregion
    }

    /// <summary>Scene data stand-in: fills what a scene file would have set in the inspector.</summary>
    public static class SceneData
    {
        /// <summary>Fills each still-null serialized field of a game component: a GameObject field gets a new
        /// inactive GameObject named after the field, a Component field a new active GameObject carrying it,
        /// an asset field a blank asset; null arrays and lists become empty.</summary>
        public static void Fill(Component c)
        {
            if (!c || c.GetType().Assembly == typeof(Engine).Assembly) return;
            foreach (var f in Serialized(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(GameObject))
                {
                    var go = new GameObject(f.Name);
                    go.SetActive(false);
                    go.transform.SetParent(c.transform, false);
                    value = go;
                }
                else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                {
                    var go = new GameObject(f.Name);
                    go.transform.SetParent(c.transform, false);
                    value = t == typeof(Transform) || t == typeof(RectTransform) ? go.transform : go.AddComponent(t);
                }
                else if (typeof(Object).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var asset = (Object)Activator.CreateInstance(t);
                    asset.name = f.Name;
                    value = asset;
                }
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(t);
                if (value != null) f.SetValue(c, value);
            }
        }

        /// <summary>Public fields and [SerializeField] ones, as Unity serializes them.</summary>
        public static IEnumerable<FieldInfo> Serialized(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
                        yield return f;
        }
    }

    internal class Invocation
    {
        public MonoBehaviour owner;
        public string method;
        public float at, repeat;
        public bool cancelled;
    }
}
