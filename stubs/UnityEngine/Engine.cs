// Plain stand-in for the Unity engine's player loop: the host's part (scenes, frames, waking, messages,
// coroutines, Instantiate and Destroy), plus Time, SceneManager, AsyncOperation, Coroutine and WaitForSeconds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>What the host (Unity itself) does: builds registered scenes and runs frames of 0.02 s.</summary>
    public static class Engine
    {
        public const float FrameTime = 0.02f;
        internal static int assetScope;
        internal static int frameCount;
        private static bool _loading;
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly Dictionary<int, Action> _scenes = new Dictionary<int, Action>();
        private static int? _pendingScene;
        private static AsyncOperation _pendingOperation;
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set by Application.Quit: the host stops its loop.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Destroys every object and forgets the scenes, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (var g in Roots().ToList()) DestroyNow(g);
            _objects.Clear(); _destroyQueue.Clear(); _coroutines.Clear(); _scenes.Clear();
            _pendingScene = null; _pendingOperation = null; frameCount = 0; QuitRequested = false;
            Input.Reset();
            Physics.Reset();
        }

        public static void RegisterScene(int index, Action build) => _scenes[index] = build;

        /// <summary>Objects created inside the action are prefabs: assets outside the scene that never wake or run.</summary>
        public static GameObject Asset(Func<GameObject> build)
        {
            assetScope++;
            try { return build(); } finally { assetScope--; }
        }

        public static IEnumerable<GameObject> SceneObjects() => _objects.Where(g => !g.isDestroyed).ToList();
        public static IEnumerable<GameObject> Roots() => SceneObjects().Where(g => g.transform.parentField == null);

        internal static void Register(GameObject g)
        {
            if (!g.isAsset && !g.registered) { g.registered = true; _objects.Add(g); }
        }

        internal static AsyncOperation LoadScene(int index)
        {
            if (!_scenes.ContainsKey(index)) throw new ArgumentException($"Scene {index} is not registered");
            _pendingScene = index;
            _pendingOperation = new AsyncOperation();
            return _pendingOperation;
        }

        /// <summary>Runs one frame of 0.02 s of game time.</summary>
        public static void Frame()
        {
            if (_pendingScene.HasValue) BuildPendingScene();
            foreach (var b in Behaviours()) EnsureStarted(b);
            // FixedUpdate runs exactly once for every frame here, whereas Unity runs it zero or
            // more times per rendered frame, depending on how much fixed time has built up.
            foreach (var b in Behaviours()) Call(b, "FixedUpdate");
            Physics.Step();
            foreach (var b in Behaviours()) Call(b, "Update");
            RunCoroutines();
            ParticleSystem.StepAll();
            ProcessDestroyQueue();
            frameCount++;
            Input.EndFrame();
        }

        private static void BuildPendingScene()
        {
            int index = _pendingScene.Value;
            var op = _pendingOperation;
            _pendingScene = null; _pendingOperation = null;
            foreach (var g in Roots().Where(g => !g.kept).ToList()) DestroyNow(g);
            _loading = true;
            try { _scenes[index](); }
            finally { _loading = false; }
            foreach (var root in Roots().ToList()) Wake(root);
            op.Complete();
        }

        private static List<MonoBehaviour> Behaviours() =>
            SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        private static bool Runs(MonoBehaviour b) => !b.isDestroyed && b.awoken && b.enabled && b.go.activeInHierarchy;

        private static void EnsureStarted(MonoBehaviour b)
        {
            if (b.started || !Runs(b)) return;
            b.started = true;
            Send(b, "Start");
        }

        private static void Call(MonoBehaviour b, string message)
        {
            EnsureStarted(b);
            if (Runs(b)) Send(b, message);
        }

        /// <summary>Calls the named message on the behaviour if it declares one; an exception is logged, as in Unity.</summary>
        public static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var m = FindMethod(b.GetType(), message);
            if (m == null) return;
            try { m.Invoke(b, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        /// <summary>Sends the message to every behaviour of the object.</summary>
        internal static void SendToObject(GameObject g, string message, params object[] args)
        {
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                if (Runs(b)) Send(b, message, args);
        }

        private static MethodInfo FindMethod(Type type, string name)
        {
            if (_methods.TryGetValue((type, name), out var found)) return found;
            MethodInfo m = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
            return _methods[(type, name)] = m;
        }

        /// <summary>Awake and OnEnable for every not yet woken behaviour of an active object in the tree; nothing while a scene
        /// loads (the scene wakes together) or in a prefab.</summary>
        internal static void Wake(GameObject g)
        {
            if (_loading || g.isAsset || g.isDestroyed || !g.activeInHierarchy) return;
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.awoken || b.isDestroyed) continue;
                b.awoken = true;
                Send(b, "Awake");
                if (b.enabled && !b.isDestroyed) Send(b, "OnEnable");
            }
            foreach (var child in g.transform.children.ToList()) Wake(child.go);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g != null) g.kept = true;
        }

        internal static void Destroy(Object obj)
        {
            if (!(obj is null) && !_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
        }

        private static void ProcessDestroyQueue()
        {
            while (_destroyQueue.Count > 0)
            {
                var obj = _destroyQueue[0];
                _destroyQueue.RemoveAt(0);
                if (obj.isDestroyed) continue;
                if (obj is GameObject g) DestroyNow(g);
                else if (obj is Transform t) DestroyNow(t.go);
                else if (obj is Component c)
                {
                    // Only OnDestroy is sent here, while Unity first sends OnDisable to an enabled
                    // behaviour on an active object that is destroyed.
                    if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                    c.go.components.Remove(c);
                    c.isDestroyed = true;
                }
                else obj.isDestroyed = true;
            }
        }

        private static void DestroyNow(GameObject g)
        {
            if (g.isDestroyed) return;
            // As with a single component, no OnDisable is sent ahead of OnDestroy, unlike Unity.
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
                if (b.awoken) Send(b, "OnDestroy");
            foreach (var child in g.transform.children.ToList()) DestroyNow(child.go);
            g.isDestroyed = true;
            foreach (var c in g.components) c.isDestroyed = true;
            g.transform.parentField?.children.Remove(g.transform);
            _objects.Remove(g);
        }

        // ---- Instantiate: copies what Unity serializes ----

        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var srcRoot = original as GameObject ?? ((Component)(Object)original).go;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            GameObject copy;
            bool wasLoading = _loading;
            int scope = assetScope;
            _loading = true;
            assetScope = 0;
            try
            {
                copy = CloneTree(srcRoot, map, pairs);
                foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            }
            finally { _loading = wasLoading; assetScope = scope; }
            copy.name = srcRoot.name + "(Clone)";
            if (parent != null) copy.transform.Attach(parent);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            Wake(copy);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            g.layer = src.layer;
            g.tag = src.tag;
            g.activeSelfField = src.activeSelfField;
            map[src] = g;
            map[src.transform] = g.transform;
            pairs.Add((src.transform, g.transform));
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var dc = g.AddComponent(c.GetType());
                map[c] = dc;
                pairs.Add((c, dc));
            }
            foreach (var child in src.transform.children)
                CloneTree(child.go, map, pairs).transform.Attach(g.transform);
            return g;
        }

        private static readonly object Keep = new object();

        private static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    var v = MapValue(f.GetValue(src), map);
                    if (v != Keep) f.SetValue(dst, v);
                }
        }

        private static object MapValue(object v, Dictionary<Object, Object> map)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            if (type.IsValueType || v is string) return v;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(MapValue(a.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(MapValue(item, map));
                return list;
            }
            // Any other reference type, such as a [Serializable] class, is not copied, so the
            // clone keeps whatever its own construction gave that field, while Unity deep-copies
            // serializable class fields.
            return Keep;
        }

        // ---- Coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            _coroutines.Add(c);
            Step(c);
            return c;
        }

        private static void RunCoroutines()
        {
            foreach (var c in _coroutines.ToList())
            {
                if (c.done || c.owner.isDestroyed || !c.owner.go.activeInHierarchy) { c.done = true; _coroutines.Remove(c); continue; }
                if (c.lastStep < frameCount && Time.time + 1e-4f >= c.resumeAt) Step(c);
                if (c.done) _coroutines.Remove(c);
            }
        }

        private static void Step(Coroutine c)
        {
            c.lastStep = frameCount;
            while (c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: c.resumeAt = Time.time + w.seconds; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    // Any other yielded value, including a Coroutine, resumes on the next frame
                    // here, while in Unity yielding a Coroutine waits until that coroutine has
                    // finished.
                    default: c.resumeAt = 0; return;
                }
            }
            c.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float resumeAt;
        internal int lastStep;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Time
    {
        /// <summary>
        /// This is always 0.02 s, while Unity's deltaTime is the measured length of the last frame.
        /// </summary>
        public static float deltaTime => Engine.FrameTime;
        public static float time => Engine.frameCount * Engine.FrameTime;
    }

    public class AsyncOperation
    {
        /// <summary>
        /// A handler added after Complete has run is never called here, while Unity calls such a
        /// late handler at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete()
        {
            try { completed?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex);
    }
}
