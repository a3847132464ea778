// Plain stand-in for the Unity engine API: the frame loop (EngineHost, stand-in only), Time, coroutines,
// the scene's object list, lifecycle calls by reflection, Instantiate's cloning and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Time
    {
        static float delta, fixedDelta = 0.02f, scale = 1f;
        internal static bool inFixed;
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float deltaTime { get { return inFixed ? fixedDelta : delta; } internal set { delta = value; } }
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get { return fixedDelta; } set { fixedDelta = value; } }
        public static float timeScale { get { return scale; } set { scale = Math.Max(0f, value); } }
    }

    /// Stand-in only: the host program and the tests drive the engine with it.
    public static partial class EngineHost
    {
        static float fixedAccumulator;

        public static void Reset()
        {
            foreach (GameObject g in Scene.Objects.ToList())
                if (g.transform.parent == null) Scene.Destroy(g, true);
            foreach (GameObject g in Scene.Objects.ToList()) Scene.Destroy(g, true);
            Scene.Objects.Clear();
            Coroutine.All.Clear();
            Scene.PendingDestroy.Clear();
            Physics.Reset();
            Resources.Clear();
            Input.Reset();
            Scene.InFrame = false;
            Time.time = Time.unscaledTime = Time.fixedTime = Time.realtimeSinceStartup = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            fixedAccumulator = 0;
        }

        /// One frame: Starts, FixedUpdate + physics, Update, coroutines, Animators, audio, LateUpdate,
        /// end-of-frame coroutines, then the destroys asked for during the frame.
        public static void Step(float deltaTime = 0.02f)
        {
            Scene.InFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = deltaTime;
                Time.deltaTime = deltaTime * Time.timeScale;
                Time.time += Time.deltaTime;
                Time.unscaledTime += deltaTime;
                // Advances by the frame's length rather than by wall-clock time as Unity's does,
                // so a frame that waits on a download still counts only deltaTime.
                Time.realtimeSinceStartup += deltaTime;

                WWW.WaitForPending(deltaTime);
                Scene.RunStarts();
                fixedAccumulator += Time.deltaTime;
                // No cap applies to how many fixed steps a long frame runs; Unity stops catching
                // up once Time.maximumDeltaTime is reached.
                while (Time.fixedDeltaTime > 0 && fixedAccumulator >= Time.fixedDeltaTime - 1e-5f)
                {
                    fixedAccumulator -= Time.fixedDeltaTime;
                    Time.fixedTime += Time.fixedDeltaTime;
                    Time.inFixed = true;
                    try
                    {
                        Scene.CallAll("FixedUpdate");
                        Physics.Simulate(Time.fixedDeltaTime);
                    }
                    finally { Time.inFixed = false; }
                    Scene.RunStarts();
                }
                Scene.CallAll("Update");
                Coroutine.RunFrame(false);
                foreach (Animator a in Scene.LiveComponents<Animator>()) if (a.enabled) a.Update(Time.deltaTime);
                foreach (AudioSource s in Scene.LiveComponents<AudioSource>()) s.Advance(deltaTime);
                Scene.CallAll("LateUpdate");
                Coroutine.RunFrame(true);
            }
            finally
            {
                Scene.InFrame = false;
                foreach (Object o in Scene.PendingDestroy.ToList()) Scene.Destroy(o, true);
                Scene.PendingDestroy.Clear();
            }
        }

        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// Steps frames until the condition holds (checked before each frame); false when maxSeconds pass first.
        public static bool RunUntil(Func<bool> condition, float maxSeconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t <= maxSeconds + 1e-4f; t += deltaTime)
            {
                if (condition()) return true;
                Step(deltaTime);
            }
            return condition();
        }
    }

    public sealed partial class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> All = new List<Coroutine>();
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string methodName;
        internal bool done;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waitFor;
        float resumeAt;
        int yieldFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = owner, root = routine, methodName = methodName };
            c.stack.Push(routine);
            All.Add(c);
            c.Advance();
            return c;
        }

        internal static void Stop(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in All.Where(which).ToList()) { c.done = true; All.Remove(c); }
        }

        bool Ready(bool endOfFrame)
        {
            if (waitFor is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || yieldFrame == Time.frameCount) return false;
            if (waitFor is WaitForSeconds) return Time.time >= resumeAt;
            if (waitFor is Coroutine c) return c.done;
            if (waitFor is AsyncOperation op) return op.isDone;
            return true;
        }

        internal static void RunFrame(bool endOfFrame)
        {
            foreach (Coroutine c in All.ToList())
                if (!c.done && c.Ready(endOfFrame)) c.Advance();
        }

        void Advance()
        {
            while (!done)
            {
                if (stack.Count == 0) { Finish(); return; }
                IEnumerator e = stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(); return; }
                if (done) return;
                if (!moved) { stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                if (y is Coroutine child && child.done) continue;
                waitFor = y;
                yieldFrame = Time.frameCount;
                if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }

        void Finish()
        {
            done = true;
            All.Remove(this);
            foreach (Coroutine w in All.Where(x => x.waitFor == this && !x.done).ToList()) w.Advance();
        }
    }

    // The scene: its objects, the lifecycle calls and the cloning done by Instantiate.
    internal static class Scene
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static bool InFrame, Cloning;
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static IEnumerable<GameObject> Live() => Objects.Where(g => g.activeInHierarchy).ToList();

        internal static IEnumerable<Component> Find(Type type) =>
            Live().SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToList();

        internal static List<T> LiveComponents<T>() where T : Component =>
            Live().SelectMany(g => g.components).OfType<T>().Where(c => !c.destroyed).ToList();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
                if (found != null) break;
            }
            return methods[key] = found;
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null); }
            catch (Exception ex) { Debug.LogException(ex); return null; }
        }

        // Calls a lifecycle method by name if the object's class (or a base) declares it; Start may be a coroutine.
        internal static void Call(object target, string name, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return;
            object r = Invoke(target, m, args.Length == 0 ? null : args);
            if (r is IEnumerator e && target is MonoBehaviour mb) Coroutine.Start(mb, e, name);
        }

        static IEnumerable<MonoBehaviour> Running() =>
            Live().SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => b.started).ToList();

        internal static void CallAll(string name)
        {
            foreach (MonoBehaviour b in Running())
                if (!b.destroyed && b.isActiveAndEnabled && FindMethod(b.GetType(), name, 0) != null) Call(b, name);
        }

        internal static void RunStarts()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var pending = Live().SelectMany(g => g.components).OfType<MonoBehaviour>()
                    .Where(b => !b.started && b.awoken && !b.destroyed).ToList();
                pending = pending.Where(b => b.isActiveAndEnabled).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour b in pending)
                    if (!b.started && !b.destroyed && b.isActiveAndEnabled) { b.started = true; Call(b, "Start"); }
            }
        }

        // Brings every component under g up to date with its object's activity (Awake/OnEnable/OnDisable).
        internal static void SyncTree(GameObject g)
        {
            foreach (GameObject d in g.Descendants().ToList())
            {
                foreach (Component c in d.components.ToList()) c.Sync();
                if (!d.Live) Coroutine.Stop(c => c.owner != null && c.owner.gameObject == d);
            }
        }

        internal static void MakeAsset(GameObject g)
        {
            foreach (GameObject d in g.Descendants().ToList())
            {
                d.isAsset = true;
                Objects.Remove(d);
                Coroutine.Stop(c => c.owner != null && c.owner.gameObject == d);
            }
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if ((object)obj == null || obj.destroyed) return;
            if (InFrame && !immediate) { if (!PendingDestroy.Contains(obj)) PendingDestroy.Add(obj); return; }
            if (obj is GameObject g)
            {
                foreach (GameObject d in g.Descendants().ToList())
                    foreach (Component c in d.components.ToList()) DestroyComponent(c);
                foreach (GameObject d in g.Descendants().ToList()) { d.destroyed = true; Objects.Remove(d); }
                g.transform.parent?.children.Remove(g.transform);
            }
            else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
            else if (obj is Component comp) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); }
            else { if (obj is ScriptableObject) Call(obj, "OnDestroy"); obj.destroyed = true; }
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.enabledCalled) { c.enabledCalled = false; c.EngineDisable(); }
            if (c is MonoBehaviour mb) Coroutine.Stop(x => x.owner == mb);
            if (c.awoken) c.EngineDestroy();
            c.destroyed = true;
        }

        // Instantiate: copies the hierarchy, its components and their fields, remapping references into the copy.
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                Object so = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, so, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), typeof(Object));
                so.name = original.name + "(Clone)";
                return so;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Cloning = true;
            GameObject copy;
            try { copy = Build(source, map, parent, position, rotation, worldSpace); }
            finally { Cloning = false; }
            foreach (GameObject d in copy.Descendants().ToList())
                foreach (Component c in d.components.ToList()) c.Sync();
            return (Object)map[original];
        }

        static GameObject Build(GameObject source, Dictionary<object, object> map, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace)
        {
            GameObject copy = CloneObject(source, map);
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            t.localPosition = source.transform.position;
            t.localRotation = source.transform.rotation;
            if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldSpace && position == null) { t.position = source.transform.position; t.rotation = source.transform.rotation; }
            }
            if (position != null) { t.position = position.Value; t.rotation = rotation.Value; }
            foreach (var pair in map.ToList())
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, null);
            foreach (var pair in map.ToList()) if (pair.Value is Component c) c.OnCloned();
            return copy;
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = copy;
                copy.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject cc = CloneObject(child.gameObject, map);
                cc.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };

        static void CopyFields(object from, object to, Dictionary<object, object> map, Type stopAt)
        {
            if (from is Behaviour fb) ((Behaviour)to).enabledField = fb.enabledField;
            for (Type t = from.GetType(); t != null && t != stopAt && !engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field is copied here, private ones included, apart from
                    // [NonSerialized] and delegate fields; Unity's Instantiate copies only
                    // serialized fields, public or marked SerializeField, and leaves the others as
                    // the new object starts.
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            if (map.TryGetValue(v, out object done)) return done;
            Type type = v.GetType();
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            // Dictionaries are deep-copied here too, though Unity does not serialize them and so
            // leaves them as the new object starts.
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
            {
                object copy = Activator.CreateInstance(type);
                map[v] = copy;
                if (v is IDictionary d) foreach (DictionaryEntry e in d) ((IDictionary)copy)[e.Key] = CopyValue(e.Value, map);
                else foreach (object e in (IList)v) ((IList)copy).Add(CopyValue(e, map));
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && type.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(type))
            {
                object copy = RuntimeHelpers.GetUninitializedObject(type);
                map[v] = copy;
                CopyFields(v, copy, map, typeof(object));
                return copy;
            }
            // Other class instances are shared between original and copy here; Unity does not copy
            // fields of types it cannot serialize.
            return v;
        }
    }
}
