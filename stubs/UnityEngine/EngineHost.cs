// Stand-in for the game engine's player loop (UnityEngine), not the engine: see README.
// The host side: build a scene, step frames, load levels, set input, register assets, read the log.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        class Routine
        {
            public MonoBehaviour owner;
            public Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public object waitingFor;
            public float resumeAt;
            public int frame;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly List<Routine> routines = new List<Routine>();
        internal static bool building;
        internal static bool buildingAsset;
        internal static int requestedLevel = -1;
        static int frame;
        static bool nextMouseDown;
        static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        static Touch[] nextTouches = new Touch[0];

        public static readonly List<string> log = new List<string>();
        public static readonly List<Exception> exceptions = new List<Exception>();
        public static readonly List<string> labels = new List<string>();
        public static bool echo;

        /// <summary>Destroys every object and clears the engine's state, as a fresh start of the player does.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.Where(o => o.transform.parent == null).ToList()) destroyNow(go);
            objects.Clear(); destroyQueue.Clear(); resources.Clear(); scenes.Clear(); routines.Clear();
            lock (log) log.Clear();
            exceptions.Clear(); labels.Clear(); nextKeys.Clear();
            nextTouches = new Touch[0];
            building = buildingAsset = nextMouseDown = false;
            requestedLevel = -1;
            frame = 0;
            Time.time = Time.deltaTime = 0;
            Input.mousePosition = Vector3.zero;
            Input.mouseDown = false; Input.keysDown.Clear(); Input.touches = new Touch[0];
            // Platform and screen size are fixed here to LinuxEditor and 1920 by 1080, whereas
            // Unity reports those of the machine it runs on.
            Application.platform = RuntimePlatform.LinuxEditor;
            Application.loadedLevel = 0;
            Screen.width = 1920; Screen.height = 1080;
            PlayerPrefs.DeleteAll();
        }

        /// <summary>Builds a scene in one batch; Awake then runs for its active objects in creation order.</summary>
        public static void BuildScene(Action build)
        {
            int first = objects.Count;
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (GameObject go in objects.Skip(first).ToList())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToList()) awake(c);
            // An object destroyed during Awake (a singleton's second copy) is gone before the next frame's Starts.
            destroyPending();
        }

        /// <summary>Builds an object that lives outside the scene, as a prefab or other asset does.</summary>
        public static GameObject BuildAsset(Func<GameObject> build)
        {
            buildingAsset = true;
            try { return build(); }
            finally { buildingAsset = false; }
        }

        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }
        public static void RegisterScene(int level, Action build) { scenes[level] = build; }

        public static void SetMouse(Vector3 position, bool buttonDown) { Input.mousePosition = position; nextMouseDown = buttonDown; }
        public static void PressKey(KeyCode key) { nextKeys.Add(key); }
        public static void SetTouches(params Touch[] touches) { nextTouches = touches; }

        /// <summary>One frame: pending Starts, Updates, coroutines, OnGUI, then the end of the frame.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.mouseDown = nextMouseDown; nextMouseDown = false;
            Input.keysDown = new HashSet<KeyCode>(nextKeys); nextKeys.Clear();
            Input.touches = nextTouches; nextTouches = new Touch[0];
            labels.Clear();

            foreach (MonoBehaviour b in live().Where(b => b.awoken && !b.started).ToList())
            {
                if (!b.isActiveAndEnabled || b.destroyed) continue;
                b.started = true;
                object result = send(b, "Start");
                if (result is IEnumerator routine) startCoroutine(b, routine);
            }
            // Each frame sends only Start, Update and OnGUI, whereas Unity also sends FixedUpdate
            // and LateUpdate, which this loop never calls. Unity also calls OnGUI more than once a
            // frame, once per GUI event.
            foreach (MonoBehaviour b in live().ToList())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) send(b, "Update");
            foreach (Routine r in routines.ToList())
                if (routines.Contains(r) && r.frame < frame && ready(r)) advance(r);
            foreach (MonoBehaviour b in live().ToList())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) send(b, "OnGUI");

            foreach (Routine r in routines.Where(r => r.waitingFor is WaitForEndOfFrame).ToList()) advance(r);
            destroyPending();
            if (requestedLevel >= 0) loadLevel();
        }

        static void destroyPending()
        {
            foreach (Object o in destroyQueue.ToList()) destroyNow(o);
            destroyQueue.Clear();
        }

        static IEnumerable<MonoBehaviour> live()
        {
            return objects.SelectMany(o => o.components.OfType<MonoBehaviour>());
        }

        static void loadLevel()
        {
            int level = requestedLevel;
            requestedLevel = -1;
            foreach (GameObject go in objects.Where(o => o.transform.parent == null && !o.keepOnLoad).ToList()) destroyNow(go);
            Application.loadedLevel = level;
            Debug.Log("Loaded level " + level);
            if (scenes.TryGetValue(level, out Action build)) BuildScene(build);
        }

        static void destroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is Component c)
            {
                c.destroyed = true;
                c.gameObject.components.Remove(c);
                routines.RemoveAll(r => r.owner == (object)c);
                if (c is MonoBehaviour m && m.awoken) send(m, "OnDestroy");
                return;
            }
            GameObject go = (GameObject)o;
            foreach (Transform child in go.transform) destroyNow(child.gameObject);
            go.destroyed = true;
            if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
            objects.Remove(go);
            foreach (Component comp in go.components.ToList()) destroyNow(comp);
        }

        internal static void awake(Component c)
        {
            // Only Awake is sent here, while Unity follows Awake with OnEnable for a behaviour
            // that is enabled.
            if (c is MonoBehaviour m && !m.awoken)
            {
                m.awoken = true;
                send(m, "Awake");
            }
        }

        internal static void awaken(GameObject go)
        {
            if (building || go.isAsset || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToList()) awake(c);
            foreach (Transform child in go.transform) awaken(child.gameObject);
        }

        internal static void stopCoroutines(GameObject go)
        {
            // The go argument is not used: every routine whose owner is now inactive in the
            // hierarchy is dropped, which covers go's own routines. Unity likewise stops a
            // behaviour's coroutines when its object is deactivated.
            routines.RemoveAll(r => !r.owner.gameObject.activeInHierarchy);
        }

        internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Routine r = new Routine { owner = owner };
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return new Coroutine();
            }
            r.stack.Push(routine);
            routines.Add(r);
            advance(r);
            return new Coroutine();
        }

        static bool ready(Routine r)
        {
            switch (r.waitingFor)
            {
                case WaitForSeconds _: return Time.time >= r.resumeAt;
                case WWW www: return www.isDone;
                case WaitForEndOfFrame _: return false;
                // Anything else, a yielded Coroutine included, lets the routine go on in the next
                // frame in this stub; in Unity, yielding a Coroutine waits until that coroutine
                // has finished.
                default: return true;
            }
        }

        static void advance(Routine r)
        {
            r.frame = frame;
            r.waitingFor = null;
            while (true)
            {
                IEnumerator top = r.stack.Peek();
                bool moved = false;
                if (!guard(() => moved = top.MoveNext())) moved = false;
                if (!routines.Contains(r)) return;
                if (!moved)
                {
                    r.stack.Pop();
                    if (r.stack.Count == 0)
                    {
                        routines.Remove(r);
                        return;
                    }
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                r.waitingFor = top.Current;
                if (top.Current is WaitForSeconds w) r.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        static object send(MonoBehaviour target, string message)
        {
            Type type = target.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, message)] = method;
            }
            object result = null;
            if (method != null) guard(() => result = method.Invoke(target, null));
            return result;
        }

        /// <summary>Runs a piece of game code as the engine does: an exception is logged and the frame goes on.</summary>
        internal static bool guard(Action action)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                exceptions.Add(e);
                Debug.LogError(e);
                return false;
            }
        }

        static IEnumerable<FieldInfo> serializedFields(Type type)
        {
            // Only public, writable instance fields count, so a private field marked
            // [SerializeField], which Unity serializes, is neither filled nor copied here.
            for (Type t = type; t != typeof(Component) && t != null; t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly) yield return f;
        }

        internal static void fillSerializedFields(Component c)
        {
            foreach (FieldInfo f in serializedFields(c.GetType()))
            {
                if (f.GetValue(c) != null) continue;
                if (f.FieldType == typeof(string)) f.SetValue(c, "");
                else if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            }
        }

        internal static Object clone(Object original, Vector3? position, Quaternion? rotation)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = cloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (Component c in map.Values.OfType<Component>())
                foreach (FieldInfo f in serializedFields(c.GetType()))
                    f.SetValue(c, remap(f.GetValue(c), map));
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation.Value;
            }
            awaken(copy);
            return map[original];
        }

        static GameObject cloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, activeSelfValue = source.activeSelfValue };
            map[source] = copy;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)copy.transform;
            map[from] = to;
            to.localPosition = from.localPosition; to.localScale = from.localScale; to.rotation = from.rotation; to.sizeDelta = from.sizeDelta;
            foreach (Component c in source.components.Skip(1))
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                foreach (FieldInfo f in serializedFields(c.GetType())) f.SetValue(cc, f.GetValue(c));
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform) cloneTree(child.gameObject, map).transform.SetParent(to, false);
            return copy;
        }

        static object remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                // A UnityEvent comes back as a new empty event, so the copy keeps none of its
                // listeners; Unity copies an event's persistent listeners on Instantiate.
                case Events.UnityEvent e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    Array array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(remap(array.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    IList copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(remap(item, map));
                    return copy;
                default: return value;
            }
        }
    }
}
