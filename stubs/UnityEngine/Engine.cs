// Stand-in for Unity's player loop: the host that runs the scene one frame at a time (Awake, Start, Update,
// FixedUpdate, physics messages, Invoke timers, animators, SyncVar hooks, delayed Destroy). Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;

namespace UnityEngine
{
    public static class Engine
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        class Timer
        {
            public MonoBehaviour target;
            public string method;
            public float due;
            public float repeat;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly List<KeyValuePair<Object, float>> doomed = new List<KeyValuePair<Object, float>>();
        static readonly HashSet<Component> started = new HashSet<Component>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly List<string> errors = new List<string>();
        static bool makingPrefab;

        // the errors the game's scripts raised (as Unity's console would show them)
        public static IReadOnlyList<string> Errors { get { return errors; } }

        // what builds a scene by name (the scenes' content is made in code by the host program)
        public static Action<string> sceneBuilder;

        // clears everything: a new run of the host
        public static void Reset()
        {
            objects.Clear();
            timers.Clear();
            doomed.Clear();
            started.Clear();
            errors.Clear();
            Physics.Reset();
            NetworkServer.Reset();
            Input.Reset();
            Time.time = 0;
        }

        // a prefab: a GameObject that is not in the scene and is only cloned by Instantiate
        public static GameObject CreatePrefab(string name, params Type[] types)
        {
            makingPrefab = true;
            try
            {
                GameObject go = new GameObject(name, types);
                return go;
            }
            finally
            {
                makingPrefab = false;
            }
        }

        internal static void Register(GameObject go)
        {
            go.isPrefab = makingPrefab;
            objects.Add(go);
        }

        // the scene's GameObjects that are not destroyed
        public static IEnumerable<GameObject> Live()
        {
            return objects.Where(g => !g.destroyed && !g.IsPrefab).ToList();
        }

        /// <summary>
        /// The old scene is torn down and the new one is built and awakened within this call,
        /// unlike Unity's SceneManager.LoadScene, which finishes loading in the next frame.
        /// </summary>
        public static void LoadScene(string name)
        {
            foreach (GameObject go in Live().Where(g => g.transform.parent == null && !g.keepOnLoad))
            {
                DestroyNow(go);
            }
            if (sceneBuilder != null)
            {
                sceneBuilder(name);
            }
            foreach (GameObject go in Live())
            {
                Awaken(go);
            }
            NetworkServer.SpawnSceneObjects();
        }

        // calls Awake once on each component of a GameObject tree that enters the scene
        internal static void Awaken(GameObject root)
        {
            if (root.IsPrefab || !root.activeInHierarchy)
            {
                return;
            }
            List<GameObject> tree = new List<GameObject>();
            Collect(root, tree);
            foreach (GameObject go in tree.Where(g => !g.awakened && g.activeInHierarchy))
            {
                go.awakened = true;
                foreach (Component c in go.components.ToList())
                {
                    AwakeComponent(c);
                }
            }
        }

        internal static void AwakeComponent(Component c)
        {
            if (c is ParticleSystem)
            {
                Call(c, "Awake", null);
            }
            if (c is MonoBehaviour)
            {
                Call(c, "Awake", null);
            }
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.transform.children.ToList())
            {
                Collect(child.gameObject, list);
            }
        }

        internal static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneObject(src, null, map, pairs);
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                CopyFields(p.Key, p.Value, map);
            }
            return clone;
        }

        static GameObject CloneObject(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.tag = src.tag;
            go.layer = src.layer;
            go.SetActiveQuiet(src.activeSelf);
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components.Where(c => !(c is Transform) && !c.destroyed))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children.Where(c => !c.destroyed).ToList())
            {
                CloneObject(child.gameObject, go.transform, map, pairs);
            }
            return go;
        }

        // Unity copies the serialized fields: public ones and [SerializeField] ones; the engine's own
        // components keep all their data. References inside the cloned tree point at the clones.
        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            for (Type t = src.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Engine).Assembly;
                foreach (FieldInfo f in t.GetFields(Members))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.Name.Contains("k__BackingField") && !engine)
                    {
                        continue;
                    }
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)
                    {
                        continue;
                    }
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v is Object)
            {
                object m;
                return map.TryGetValue(v, out m) ? m : v;
            }
            Array a = v as Array;
            if (a != null && typeof(Object).IsAssignableFrom(a.GetType().GetElementType()))
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; ++i)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (a != null)
            {
                return a.Clone();
            }
            return v;
        }

        internal static void SetActiveQuiet(this GameObject go, bool active)
        {
            typeof(GameObject).GetField("active", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, active);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            doomed.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToList())
                {
                    DestroyNow(child.gameObject);
                }
                foreach (Component c in go.components)
                {
                    c.destroyed = true;
                }
                go.destroyed = true;
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                objects.Remove(go);
                timers.RemoveAll(x => x.target.gameObject == null || ReferenceEquals(x.target.gameObject, go));
                return;
            }
            obj.destroyed = true;
            timers.RemoveAll(x => ReferenceEquals(x.target, obj));
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            timers.Add(new Timer { target = target, method = method, due = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            timers.RemoveAll(x => ReferenceEquals(x.target, target) && (method == null || x.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return timers.Any(x => ReferenceEquals(x.target, target) && (method == null || x.method == method));
        }

        static MethodInfo Find(Type type, string name, int args)
        {
            MethodInfo m;
            if (methods.TryGetValue((type, name, args), out m))
            {
                return m;
            }
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(Members).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args);
            }
            methods[(type, name, args)] = m;
            return m;
        }

        // calls a message by name, as Unity does, logging an exception and going on
        internal static bool Call(Component c, string name, object arg)
        {
            MethodInfo m = Find(c.GetType(), name, arg == null ? 0 : 1);
            if (m == null)
            {
                return false;
            }
            try
            {
                m.Invoke(c, arg == null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(c.GetType().Name + "." + name + ": " + e.InnerException);
            }
            return true;
        }

        // calls a method on every script of the GameObject (animation events, SendMessage)
        public static void Send(GameObject go, string name, object arg)
        {
            foreach (Component c in go.components.ToList())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    Call(c, name, arg);
                }
            }
        }

        // the components of a kind on the active objects
        static List<T> Active<T>(IEnumerable<GameObject> live)
        {
            return live.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>()).ToList();
        }

        static IEnumerable<MonoBehaviour> Behaviours(IEnumerable<GameObject> live)
        {
            return Active<MonoBehaviour>(live).Where(b => b.enabled).ToList();
        }

        // one frame of the game
        public static void Step()
        {
            // Every frame lasts exactly Time.fixedDeltaTime, so FixedUpdate runs exactly once
            // before each Update. In Unity, frame time varies, and a frame can run no fixed step
            // or several.
            Time.deltaTime = Time.fixedDeltaTime;
            Time.time += Time.deltaTime;
            List<GameObject> live = Live().ToList();
            foreach (MonoBehaviour b in Behaviours(live))
            {
                Begin(b);
            }
            foreach (MonoBehaviour b in Behaviours(live))
            {
                Call(b, "FixedUpdate", null);
            }
            foreach (ParticleSystem p in Active<ParticleSystem>(live))
            {
                p.Advance(Time.deltaTime);
            }
            Physics.Step(live);
            RunTimers();
            foreach (MonoBehaviour b in Behaviours(Live()))
            {
                if (!b.destroyed && b.enabled)
                {
                    Begin(b);
                    Call(b, "Update", null);
                }
            }
            foreach (NavMeshAgent a in Active<NavMeshAgent>(Live()))
            {
                a.Move();
            }
            foreach (Animator a in Active<Animator>(Live()))
            {
                a.Advance(Time.deltaTime);
            }
            SyncVars.Poll(Live());
            foreach (KeyValuePair<Object, float> d in doomed.Where(d => d.Value <= Time.time).ToList())
            {
                doomed.Remove(d);
                GameObject owner = (d.Key as Component)?.gameObject ?? d.Key as GameObject;
                DestroyNow(d.Key);
                if (d.Key is Component && owner != null)
                {
                    owner.components.Remove((Component)d.Key);
                }
            }
            Input.EndFrame();
        }

        // Start comes once before a script's first update
        static void Begin(MonoBehaviour b)
        {
            if (started.Add(b))
            {
                Call(b, "Start", null);
            }
        }

        // runs frames for a span of game time
        public static void Run(float seconds)
        {
            int frames = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < frames; ++i)
            {
                Step();
            }
        }

        static void RunTimers()
        {
            foreach (Timer t in timers.Where(t => t.due <= Time.time + 1e-4f).OrderBy(t => t.due).ToList())
            {
                if (!timers.Contains(t) || t.target.destroyed || !t.target.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (t.repeat > 0)
                {
                    t.due += t.repeat;
                }
                else
                {
                    timers.Remove(t);
                }
                Call(t.target, t.method, null);
            }
        }
    }
}
