// Stand-in for Unity's scene objects (Object, GameObject, Component, Transform, MonoBehaviour),
// not the real engine: plain objects whose lifecycle the stand-in frame loop (Engine) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Scene objects here are plain C# objects that Engine drives. A destroyed flag makes each one
    /// compare equal to null. Activation, enabling and destruction are handed to Engine, which
    /// calls the lifecycle methods. Instantiate works in two passes: it first creates copies of the
    /// objects and components and records each original-to-copy pair, then copies serialized fields
    /// with references remapped through those pairs. HideFlags has only two members here, fewer
    /// than Unity's enum.
    /// </summary>
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        string objectName = string.Empty;
        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static void Destroy(Object obj)
        {
            if (obj) Engine.QueueDestroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity applies DontDestroyOnLoad only to a root object and logs a warning for any
            // other; this stub instead marks the root of the target's hierarchy.
            if (go) go.transform.root.gameObject.dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static Object FindObjectOfType(Type type)
        {
            foreach (var go in Engine.Objects.ToList())
            {
                if (!go || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) return go;
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && c) return c;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Deep-clones the object with its children and components; references inside the
        /// original are remapped to the clone, Awake and OnEnable run before it returns.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            var clone = Clone(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var t in clone.transform.Walk()) { t.gameObject.isPrefab = false; Engine.Register(t.gameObject); }
            var pairs = map.Where(p => p.Key is Component).ToList();
            foreach (var p in pairs)
                CopyFields((Component)p.Key, (Component)p.Value, map);
            if (parent != null) clone.transform.SetParent(parent, false);
            Engine.Activate(clone);
            return original is GameObject ? (T)(object)clone : (T)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, false);
            go.tag = source.tag;
            go.activeSelfField = source.activeSelf;
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localScale = source.transform.localScale;
            go.transform.rotation = source.transform.rotation;
            ((RectTransform)go.transform).sizeDelta = ((RectTransform)source.transform).sizeDelta;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
                Clone(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabled;
            for (var t = from.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true))) continue;
                    // Fields of UnityEngine.Events types keep the clone's own value here, whereas
                    // Unity copies serialized UnityEvents and their listeners to the clone.
                    if (f.FieldType.Namespace == "UnityEngine.Events") continue;
                    if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() != typeof(List<>)) continue; // not serialized (e.g. Dictionary): keeps the clone's own
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            // An instance of a plain serializable class is returned as is, so the original and the
            // clone share it, whereas Unity gives the clone its own copy.
            return v;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;
        internal bool dontDestroy;
        internal bool isPrefab;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
            components.Add(transform);
            if (register) Engine.Register(this);
            else { isPrefab = true; }
        }

        public GameObject gameObject => this;
        public bool activeSelf => activeSelfField;
        public bool activeInHierarchy => !destroyed && !isPrefab && activeSelfField && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (value == activeSelfField) return;
            bool was = activeInHierarchy;
            activeSelfField = value;
            if (was && !activeInHierarchy) Engine.Deactivate(this);
            else if (!was && activeInHierarchy) Engine.Activate(this);
        }

        /// <summary>
        /// An undefined tag just gives false here, whereas Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Enable(mb);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && c);
        public T[] GetComponents<T>() => components.Where(c => c is T && c).Cast<T>().ToArray();

        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));

        public Component GetComponentInChildren(Type type)
        {
            foreach (var t in transform.Walk())
                if (t.gameObject.activeInHierarchy || isPrefab)
                {
                    var c = t.gameObject.GetComponent(type);
                    if (c) return c;
                }
            return null;
        }

        /// <summary>
        /// A message that no component handles is silently ignored here, whereas Unity's default
        /// RequireReceiver option logs an error.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToList())
                if (c is MonoBehaviour mb) Engine.Call(mb, methodName, value == null ? new object[0] : new[] { value });
        }

        /// <summary>Finds an active object by name, or by path "a/b".</summary>
        public static GameObject Find(string name)
        {
            // A leading '/' is trimmed, so "/a" matches an object named a at any depth, whereas in
            // Unity a leading '/' limits the search to root objects.
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.Objects.ToList())
            {
                if (!go.activeInHierarchy || go.name != parts[0]) continue;
                if (parts.Length == 1) return go;
                var t = go.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) =>
            Engine.Objects.ToList().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public bool CompareTag(string t) => gameObject.tag == t;
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;
        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (this is MonoBehaviour mb)
                {
                    if (value) Engine.Enable(mb);
                    else Engine.Disable(mb, false);
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, isEnabledNow;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + gameObject.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            Engine.Coroutines.Add(co);
            co.Resume();
            return co;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Engine.FindMethod(GetType(), methodName, 0);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in Engine.Coroutines.ToList())
                if (co.owner == this && co.Runs(routine)) co.Stop();
        }

        public void StopCoroutine(string methodName)
        {
            foreach (var co in Engine.Coroutines.ToList())
                if (co.owner == this && co.MethodName == methodName) co.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Engine.Coroutines.ToList())
                if (ReferenceEquals(co.owner, this)) co.Stop();
        }

        public void Invoke(string methodName, float time) =>
            Engine.Invocations.Add(new Invocation { owner = this, method = methodName, at = Time.time + time });

        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.Invocations.Add(new Invocation { owner = this, method = methodName, at = Time.time + time, repeat = Math.Max(repeatRate, 0.0001f) });

        public void CancelInvoke()
        {
            foreach (var i in Engine.Invocations) if (ReferenceEquals(i.owner, this)) i.cancelled = true;
        }

        public void CancelInvoke(string methodName)
        {
            foreach (var i in Engine.Invocations) if (ReferenceEquals(i.owner, this) && i.method == methodName) i.cancelled = true;
        }

        public bool IsInvoking() => Engine.Invocations.Any(i => ReferenceEquals(i.owner, this) && !i.cancelled);
        public bool IsInvoking(string methodName) => Engine.Invocations.Any(i => ReferenceEquals(i.owner, this) && !i.cancelled && i.method == methodName);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 position
        {
            // Only the parents' positions are added up, and their rotation and scale are ignored,
            // whereas in Unity a child's world position follows the parent's rotation and scale.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Transform root => parent == null ? this : parent.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            var world = position;
            bool was = gameObject.activeInHierarchy;
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
            if (worldPositionStays) position = world;
            if (p != null && p.gameObject.isPrefab != gameObject.isPrefab)
                foreach (var t in Walk()) t.gameObject.isPrefab = p.gameObject.isPrefab;
            if (was && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
            else if (!was && gameObject.activeInHierarchy) Engine.Activate(gameObject);
        }

        /// <summary>A direct child by name, or a path "a/b" below this transform.</summary>
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        /// <summary>This transform and all below it, depth first.</summary>
        public IEnumerable<Transform> Walk()
        {
            yield return this;
            foreach (var c in children.ToList())
                foreach (var t in c.Walk()) yield return t;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }
}
