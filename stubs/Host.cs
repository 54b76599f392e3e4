// Stand-in of the Unity engine (not the engine): the player loop, Instantiate and Destroy, and the
// small host API (Step, Clear) with which a host program or a test runs the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int _suspended;

        /// <summary>Every object in the scene, inactive ones included.</summary>
        public static IEnumerable<GameObject> Objects => objects.ToArray();

        /// <summary>True once Application.Quit has run.</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>Runs one frame of the given length in seconds (before Time.timeScale).</summary>
        public static void Step(float seconds)
        {
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            foreach (var b in behaviours.ToArray())
                if (b.live && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started) Send(b, "Update");
            foreach (var r in routines.ToArray())
                if (!r.done && r.frame < Time.frameCount && Ready(r)) Advance(r);
            foreach (var b in behaviours.ToArray())
                if (b.live && b.started) Send(b, "LateUpdate");
        }

        /// <summary>Destroys every object and resets time and input, so that a test starts clean.</summary>
        public static void Clear()
        {
            DestroyAll();
            objects.Clear();
            behaviours.Clear();
            routines.Clear();
            Time.time = Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            AudioListener.volume = 1f;
            PlayerPrefs.Forget();
            InputSystem.Keyboard.current = new InputSystem.Keyboard();
            InputSystem.Mouse.current = new InputSystem.Mouse();
            InputSystem.Touchscreen.current = null;
            HasQuit = false;
        }

        static void DestroyAll()
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent is null) Destroy(go);
        }

        internal static void Quit()
        {
            if (HasQuit) return;
            foreach (var b in behaviours.ToArray())
                if (b.awoken && b.gameObject.activeInHierarchy) Send(b, "OnApplicationQuit");
            HasQuit = true;
            DestroyAll();
            PlayerPrefs.Save();
        }

        internal static void Send(MonoBehaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = key.Item1; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                if (method.Invoke(b, null) is IEnumerator routine) StartCoroutine(b, routine);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Brings Awake, OnEnable and OnDisable up to date for every behaviour under root.</summary>
        internal static void Sync(GameObject root)
        {
            if (_suspended > 0) return;
            foreach (var go in root.Subtree().ToList())
            {
                foreach (var c in go.components.ToArray())
                {
                    if (!(c is MonoBehaviour b) || b.destroyed) continue;
                    if (!b.awoken && go.activeInHierarchy) { b.awoken = true; Send(b, "Awake"); }
                    bool live = b.awoken && !b.destroyed && b.enabled && go.activeInHierarchy;
                    if (live && !b.live) { b.live = true; Send(b, "OnEnable"); }
                    else if (!live && b.live) { b.live = false; Send(b, "OnDisable"); }
                    // A deactivated object's coroutines stop; a disabled behaviour keeps them.
                    if (!go.activeInHierarchy) StopAll(b);
                }
            }
        }

        /// <summary>
        /// Tears down immediately, sending OnDisable and OnDestroy inside this call. Unity's
        /// Object.Destroy instead waits until the end of the current frame.
        /// </summary>
        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = go.Subtree().ToList();
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray()) Kill(c);
                _suspended++;
                go.transform.parent = null;
                _suspended--;
                foreach (var g in tree) { g.destroyed = true; objects.Remove(g); }
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component component)
            {
                Kill(component);
                component.gameObject.components.Remove(component);
            }
            else obj.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour b)
            {
                if (b.live) { b.live = false; Send(b, "OnDisable"); }
                StopAll(b);
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        internal static T Find<T>() where T : Object
        {
            foreach (var go in objects)
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (!c.destroyed && c is T t) return t;
            return null;
        }

        // ---------- coroutines ----------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var r = new Coroutine { owner = owner };
            r.stack.Push(routine);
            routines.Add(r);
            owner.routines.Add(r);
            Advance(r);
            return r;
        }

        internal static void Finish(Coroutine r)
        {
            if (r is null || r.done) return;
            r.done = true;
            routines.Remove(r);
            r.owner.routines.Remove(r);
        }

        static void StopAll(MonoBehaviour b)
        {
            foreach (var r in b.routines.ToArray()) Finish(r);
        }

        static bool Ready(Coroutine r)
        {
            // Any yielded value other than WaitForSeconds, a Coroutine or an IEnumerator resumes
            // on the next frame's coroutine pass here. In Unity, WaitForEndOfFrame resumes later
            // in the same frame, and WaitForFixedUpdate resumes after physics.
            switch (r.wait)
            {
                case WaitForSeconds _: return Time.time >= r.until;
                case Coroutine other: return other.done;
                default: return true;
            }
        }

        // Runs the routine up to its next yield; a yielded IEnumerator runs nested at once.
        static void Advance(Coroutine r)
        {
            while (!r.done)
            {
                if (r.stack.Count == 0) { Finish(r); return; }
                IEnumerator e = r.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(r); return; }
                if (r.done) return;
                if (!more) { r.stack.Pop(); continue; }
                if (e.Current is IEnumerator nested) { r.stack.Push(nested); continue; }
                r.wait = e.Current;
                r.frame = Time.frameCount;
                if (e.Current is WaitForSeconds w) r.until = Time.time + w.seconds;
                return;
            }
        }

        // ---------- Instantiate ----------

        internal static T Clone<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null) throw new ArgumentException("Instantiate takes a GameObject or a Component.");
            var map = new Dictionary<Object, Object>();
            _suspended++;
            GameObject root;
            try
            {
                root = CopyTree(source, null, map);
                foreach (var pair in map)
                    if (pair.Key is Component from) CopyFields(from, pair.Value, map);
                root.name = source.name + "(Clone)";
                root.transform.localPosition = source.transform.position;
                root.transform.localRotation = source.transform.rotation;
            }
            finally { _suspended--; }
            Sync(root);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            go.layer = source.layer;
            go.tag = source.tag;
            go.active = source.active;
            map[source] = go;
            map[source.transform] = go.transform;
            if (parent is not null) go.transform.SetParent(parent, false);
            foreach (var c in source.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddComponent(c.GetType());
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, go.transform, map);
            return go;
        }

        // Public and [SerializeField] fields are copied as the engine serializes them; references
        // into the copied tree point at the copies.
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly
                        && !f.IsDefined(typeof(NonSerializedAttribute)) && Serializable(f.FieldType))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        /// <summary>
        /// Every value type counts as copyable here. Unity serializes a custom struct only when it
        /// is marked [Serializable].
        /// </summary>
        static bool Serializable(Type t)
        {
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsClass && t.Assembly != typeof(object).Assembly && t.IsDefined(typeof(SerializableAttribute), false));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var copy) ? copy : o;
                case string _: return value;
                case Array array:
                    var items = (Array)array.Clone();
                    for (int i = 0; i < items.Length; i++) items.SetValue(CopyValue(array.GetValue(i), map), i);
                    return items;
                case IList list:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            if (value.GetType().IsValueType) return value;
            var instance = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, instance, map);
            return instance;
        }
    }
}
