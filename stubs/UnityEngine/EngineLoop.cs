// Stand-in for the Unity player loop (UnityEngine): the host's handle that steps frames; no engine on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineLoop
    {
        class Invocation
        {
            public MonoBehaviour target;
            public string methodName;
            public double time;
        }

        class LevelLoad
        {
            public string name;
            public int index;
            public bool additive;
            public AsyncOperation operation;
        }

        const double Epsilon = 1e-6;

        public static float FrameStep = 1f / 30f;
        public static string[] Levels;
        public static event Action<string> LevelLoading;

        // Set by Application.Quit and Application.OpenURL, for the host and the tests.
        public static bool QuitRequested;
        public static string LastOpenedURL;

        internal static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        static long s_notifications;
        internal static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<Task> s_webRequests = new List<Task>();
        internal static string s_loadedLevelName = string.Empty;
        internal static string s_dataFolder;

        static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<Invocation> s_invocations = new List<Invocation>();
        static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
        static readonly List<LevelLoad> s_levelLoads = new List<LevelLoad>();
        static readonly List<Action> s_nextFrame = new List<Action>();
        static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();
        static double s_fixedTime;
        static HashSet<KeyValuePair<Collider, Collider>> s_touching = new HashSet<KeyValuePair<Collider, Collider>>();

        public static void Step()
        {
            Action[] actions = s_nextFrame.ToArray();
            s_nextFrame.Clear();
            foreach (Action action in actions)
                Guarded(action);

            // Network is instant in game time: requests in flight finish before the frame runs.
            Task[] requests;
            lock (s_webRequests)
            {
                requests = s_webRequests.ToArray();
                s_webRequests.Clear();
            }
            // Unlike Unity, the frame blocks here until the requests finish, and a request still
            // running after 30 seconds is no longer awaited and is dropped from the list without
            // being cancelled.
            Task.WaitAll(requests, TimeSpan.FromSeconds(30));

            s_behaviours.RemoveAll(b => b.m_destroyed);

            MonoBehaviour[] starting = s_pendingStart.ToArray();
            s_pendingStart.Clear();
            List<MonoBehaviour> notReady = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in starting)
            {
                if (b.m_destroyed)
                    continue;
                if (!b.m_enabled || !b.gameObject.activeInHierarchy)
                {
                    notReady.Add(b);
                    continue;
                }
                b.m_started = true;
                Call(b, "Start");
            }
            s_pendingStart.InsertRange(0, notReady);

            Time.s_inFixedStep = true;
            // Unlike Unity, which limits catch-up with Time.maximumDeltaTime, this loop runs every
            // fixed step the elapsed time covers: with FrameStep 1/30 and fixedDeltaTime 0.02, the
            // first frame runs none and each later frame runs one or two FixedUpdates.
            while (Time.fixedDeltaTime > 0f && s_fixedTime + Time.fixedDeltaTime <= Time.s_time + Epsilon)
            {
                s_fixedTime += Time.fixedDeltaTime;
                CallUpdates("FixedUpdate");
                UpdateTriggers();
            }
            Time.s_inFixedStep = false;

            CallUpdates("Update");
            ResumeCoroutines(false);

            foreach (Invocation invocation in s_invocations.ToArray())
            {
                if (invocation.time > Time.s_time + Epsilon)
                    continue;
                s_invocations.Remove(invocation);
                if (invocation.target)
                    Call(invocation.target, invocation.methodName);
            }

            Guarded(Animation.UpdateAll);
            CallUpdates("LateUpdate");
            ResumeCoroutines(true);

            for (int i = 0; i < s_destroyQueue.Count; )
            {
                KeyValuePair<Object, double> entry = s_destroyQueue[i];
                if (entry.Value > Time.s_time + Epsilon)
                {
                    i++;
                    continue;
                }
                s_destroyQueue.RemoveAt(i);
                DestroyNow(entry.Key);
                i = 0;
            }

            LevelLoad[] loads = s_levelLoads.ToArray();
            s_levelLoads.Clear();
            foreach (LevelLoad load in loads)
                LoadLevelNow(load);

            Time.s_frameCount++;
            // Time advances by the fixed FrameStep per Step, times timeScale, and realtime
            // advances by FrameStep alone, rather than by the measured frame time as in Unity.
            Time.s_time += FrameStep * Time.timeScale;
            Time.s_realtime += FrameStep;
        }

        public static void Run(int frames)
        {
            for (int i = 0; i < frames; i++)
                Step();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Step();
            return condition();
        }

        public static void NextFrame(Action action)
        {
            s_nextFrame.Add(action);
        }

        // A prefab asset the host builds as the asset holds it (inactive while built, so nothing wakes), for
        // Resources.Load of that path (or, with no path, for a scene's reference): kept out of the scene;
        // Instantiate makes live copies of it.
        public static void AddPrefab(string path, GameObject prefab)
        {
            foreach (GameObject go in Hierarchy(prefab))
                s_gameObjects.Remove(go);
            prefab.m_activeSelf = true;
            if (path != null)
                s_prefabs[path] = prefab;
        }

        /// <summary>
        /// Unlike a quit in Unity, no OnApplicationQuit is sent before the OnDisable and OnDestroy
        /// calls.
        /// </summary>
        public static void Reset(string dataFolder = null)
        {
            // As when the player quits: the enabled behaviours of active objects get OnDisable, then all OnDestroy.
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_destroyed && b.m_awoken && b.m_enabled && b.gameObject.activeInHierarchy)
                    Call(b, "OnDisable");
            }
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_destroyed && b.m_awoken)
                    Call(b, "OnDestroy");
            }
            foreach (GameObject go in s_gameObjects)
            {
                foreach (Component c in go.m_components)
                    c.m_destroyed = true;
                go.m_destroyed = true;
            }
            s_gameObjects.Clear();
            s_prefabs.Clear();
            s_behaviours.Clear();
            s_pendingStart.Clear();
            s_coroutines.Clear();
            s_invocations.Clear();
            s_destroyQueue.Clear();
            s_levelLoads.Clear();
            s_nextFrame.Clear();
            lock (s_webRequests)
                s_webRequests.Clear();
            s_loadedLevelName = string.Empty;
            s_fixedTime = 0;
            s_touching.Clear();
            Time.s_time = 0;
            Time.s_realtime = 0;
            Time.s_frameCount = 0;
            Time.timeScale = 1f;
            Input.ResetState();
            QuitRequested = false;
            LastOpenedURL = null;
            s_dataFolder = dataFolder;
            PlayerPrefs.s_prefs = null;
        }

        internal static string DataFolder
        {
            get
            {
                string folder = s_dataFolder ?? Path.Combine(Application.dataPath, "PlayerData");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        // The physics step only finds trigger contacts: a pair of enabled colliders on active objects, one of
        // them a trigger and one moved by a Rigidbody (on its object or a parent), whose world boxes overlap now
        // and did not at the last step, sends OnTriggerEnter to both objects.
        static void UpdateTriggers()
        {
            List<Collider> colliders = new List<Collider>();
            List<Rigidbody> bodies = new List<Rigidbody>();
            foreach (GameObject go in s_gameObjects)
            {
                foreach (Component c in go.m_components)
                {
                    if (c is Collider && ((Collider)c).enabled && !c.m_destroyed && go.activeInHierarchy)
                    {
                        colliders.Add((Collider)c);
                        Transform t = go.transform;
                        while (t != null && t.gameObject.GetComponent<Rigidbody>() == null)
                            t = t.m_parent;
                        bodies.Add(t != null ? t.gameObject.GetComponent<Rigidbody>() : null);
                    }
                }
            }
            HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();
            List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger || bodies[i] == bodies[j])
                        continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    // Overlap is tested on the two bounds boxes rather than on the collider shapes
                    // as Unity does, so a round or rotated collider can report a contact here that
                    // Unity would not.
                    if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y || ba.min.z > bb.max.z || bb.min.z > ba.max.z)
                        continue;
                    KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(a, b);
                    touching.Add(pair);
                    if (!s_touching.Contains(pair))
                        entered.Add(pair);
                }
            }
            s_touching = touching;
            // Unlike Unity, a pair that stays or stops overlapping sends nothing, because there is
            // no OnTriggerStay or OnTriggerExit.
            foreach (KeyValuePair<Collider, Collider> pair in entered)
            {
                SendMessage(new GameObject[] { pair.Key.gameObject }, "OnTriggerEnter", pair.Value, SendMessageOptions.DontRequireReceiver);
                SendMessage(new GameObject[] { pair.Value.gameObject }, "OnTriggerEnter", pair.Key, SendMessageOptions.DontRequireReceiver);
            }
        }

        static void CallUpdates(string p_method)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (b.m_started && b.m_enabled && !b.m_destroyed && b.gameObject.activeInHierarchy)
                    Call(b, p_method);
            }
        }


        internal static List<GameObject> Hierarchy(GameObject p_root)
        {
            List<GameObject> list = new List<GameObject>();
            AddHierarchy(p_root.transform, list);
            return list;
        }

        static void AddHierarchy(Transform p_transform, List<GameObject> p_list)
        {
            p_list.Add(p_transform.gameObject);
            foreach (Transform child in p_transform.m_children)
                AddHierarchy(child, p_list);
        }

        static IEnumerable<MonoBehaviour> Behaviours(GameObject p_go)
        {
            foreach (Component c in p_go.m_components.ToArray())
            {
                if (c is MonoBehaviour && !c.m_destroyed)
                    yield return (MonoBehaviour)c;
            }
        }

        internal static void Awaken(MonoBehaviour p_behaviour)
        {
            if (!p_behaviour.m_awoken)
            {
                p_behaviour.m_awoken = true;
                s_pendingStart.Add(p_behaviour);
                p_behaviour.m_inAwake = true;
                Call(p_behaviour, "Awake");
                p_behaviour.m_inAwake = false;
            }
            if (p_behaviour.m_enabled && !p_behaviour.m_destroyed && p_behaviour.gameObject.activeInHierarchy)
                Call(p_behaviour, "OnEnable");
        }

        static void Activate(GameObject p_go)
        {
            p_go.m_notified = ++s_notifications;
            foreach (MonoBehaviour b in Behaviours(p_go))
            {
                if (!p_go.activeInHierarchy)
                    break;
                Awaken(b);
            }
        }

        static void Deactivate(GameObject p_go)
        {
            p_go.m_notified = ++s_notifications;
            foreach (MonoBehaviour b in Behaviours(p_go))
            {
                if (b.m_awoken && b.m_enabled)
                    Call(b, "OnDisable");
                StopCoroutines(b, null);
            }
        }

        internal static void ActivateHierarchy(GameObject p_root)
        {
            foreach (GameObject go in Hierarchy(p_root))
            {
                if (go.activeInHierarchy)
                    Activate(go);
            }
        }

        // Runs a change of activity or parent, then sends Awake/OnEnable/OnDisable to the objects
        // whose activity in the hierarchy changed.
        internal static void ChangeHierarchy(GameObject p_root, Action p_change)
        {
            List<GameObject> objects = Hierarchy(p_root);
            bool[] before = objects.ConvertAll(go => go.activeInHierarchy).ToArray();
            long mark = s_notifications;
            p_change();
            for (int i = 0; i < objects.Count; i++)
            {
                // A change made from inside the callbacks (e.g. Awake turning a child off) has told that object already.
                if (objects[i].m_notified > mark)
                    continue;
                bool now = objects[i].activeInHierarchy && !objects[i].m_destroyed;
                if (before[i] && !now)
                    Deactivate(objects[i]);
                else if (!before[i] && now)
                    Activate(objects[i]);
            }
        }

        internal static void QueueDestroy(Object p_obj, float p_delay)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, double>(p_obj, Time.s_time + p_delay));
        }

        internal static void DestroyNow(Object p_obj)
        {
            if (!p_obj)
                return;

            GameObject go = p_obj as GameObject;
            if ((object)go != null)
            {
                List<GameObject> objects = Hierarchy(go);
                foreach (GameObject g in objects)
                {
                    if (g.activeInHierarchy)
                        Deactivate(g);
                }
                foreach (GameObject g in objects)
                {
                    foreach (MonoBehaviour b in Behaviours(g))
                    {
                        if (b.m_awoken)
                            Call(b, "OnDestroy");
                        StopCoroutines(b, null);
                    }
                }
                foreach (GameObject g in objects)
                {
                    foreach (Component c in g.m_components)
                        c.m_destroyed = true;
                    g.m_destroyed = true;
                }
                if (go.transform.m_parent != null)
                    go.transform.m_parent.m_children.Remove(go.transform);
                s_gameObjects.RemoveAll(g => g.m_destroyed);
                return;
            }

            Component component = p_obj as Component;
            if ((object)component != null)
            {
                // A Transform is kept without any message here, while Unity also keeps it but logs
                // an error that it can't be destroyed.
                if (component is Transform)
                    return;
                MonoBehaviour b = component as MonoBehaviour;
                if ((object)b != null)
                {
                    if (b.m_awoken && b.m_enabled && b.gameObject.activeInHierarchy)
                        Call(b, "OnDisable");
                    StopCoroutines(b, null);
                    if (b.m_awoken)
                        Call(b, "OnDestroy");
                }
                component.gameObject.m_components.Remove(component);
            }
            p_obj.m_destroyed = true;
        }


        static MethodInfo[] FindMethods(Type p_type, string p_name)
        {
            KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(p_type, p_name);
            MethodInfo[] methods;
            if (s_methods.TryGetValue(key, out methods))
                return methods;
            List<MethodInfo> found = new List<MethodInfo>();
            for (Type t = p_type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == p_name && !m.ContainsGenericParameters && m.GetParameters().Length <= 1)
                        found.Add(m);
                }
            }
            methods = found.ToArray();
            s_methods[key] = methods;
            return methods;
        }

        static MethodInfo SelectMethod(MethodInfo[] p_methods, object p_value)
        {
            if (p_value != null)
            {
                foreach (MethodInfo m in p_methods)
                {
                    if (m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(p_value))
                        return m;
                }
            }
            foreach (MethodInfo m in p_methods)
            {
                if (m.GetParameters().Length == 0)
                    return m;
            }
            return p_methods.Length > 0 ? p_methods[0] : null;
        }

        internal static void Call(MonoBehaviour p_target, string p_method)
        {
            Call(p_target, p_method, null, false);
        }

        // Calls the named method (public or not, no parameter or one) on the behaviour. An exception
        // is logged and goes no further; a returned IEnumerator is started as a coroutine unless
        // p_returnRoutine asks for it back. Returns null, also when there is no such method.
        internal static object Call(MonoBehaviour p_target, string p_method, object p_value, bool p_returnRoutine)
        {
            bool found;
            return Call(p_target, p_method, p_value, p_returnRoutine, out found);
        }

        static object Call(MonoBehaviour p_target, string p_method, object p_value, bool p_returnRoutine, out bool p_found)
        {
            MethodInfo method = SelectMethod(FindMethods(p_target.GetType(), p_method), p_value);
            p_found = method != null;
            if (method == null)
                return null;
            object result = null;
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = null;
                if (parameters.Length == 1)
                {
                    Type type = parameters[0].ParameterType;
                    args = new object[] { p_value == null && type.IsValueType ? Activator.CreateInstance(type) : p_value };
                }
                result = method.Invoke(p_target, args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                LogException(e);
            }
            if (p_returnRoutine || !(result is IEnumerator))
                return result;
            StartCoroutine(p_target, (IEnumerator)result, null);
            return null;
        }

        internal static void SendMessage(IEnumerable<GameObject> p_targets, string p_method, object p_value, SendMessageOptions p_options)
        {
            bool received = false;
            foreach (GameObject go in new List<GameObject>(p_targets))
            {
                if (!go || !go.activeInHierarchy)
                    continue;
                foreach (MonoBehaviour b in Behaviours(go))
                {
                    bool found;
                    Call(b, p_method, p_value, false, out found);
                    received |= found;
                }
            }
            if (!received && p_options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + p_method + " has no receiver!");
        }

        internal static void LogException(Exception p_exception)
        {
            Debug.LogError(p_exception.ToString());
        }

        static void Guarded(Action p_action)
        {
            try
            {
                p_action();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        internal static void AddInvoke(MonoBehaviour p_target, string p_method, float p_delay)
        {
            s_invocations.Add(new Invocation { target = p_target, methodName = p_method, time = Time.s_time + p_delay });
        }


        internal static Coroutine StartCoroutine(MonoBehaviour p_owner, IEnumerator p_routine, string p_methodName)
        {
            if (!p_owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + p_owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine { m_owner = p_owner, m_routine = p_routine, m_methodName = p_methodName };
            s_coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour p_owner, string p_methodName)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if ((object)c.m_owner == p_owner && (p_methodName == null || c.m_methodName == p_methodName))
                {
                    c.m_stopped = true;
                    s_coroutines.Remove(c);
                }
            }
        }

        static void Advance(Coroutine p_coroutine)
        {
            bool more;
            try
            {
                more = p_coroutine.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                LogException(e);
                more = false;
            }
            if (p_coroutine.m_stopped)
                return;
            if (!more)
            {
                p_coroutine.m_done = true;
                s_coroutines.Remove(p_coroutine);
                foreach (Coroutine waiter in p_coroutine.m_waiters)
                {
                    if (!waiter.m_stopped && waiter.m_wait == p_coroutine)
                        Advance(waiter);
                }
                return;
            }
            object wait = p_coroutine.m_routine.Current;
            p_coroutine.m_wait = wait;
            p_coroutine.m_waitFrame = Time.s_frameCount;
            if (wait is WaitForSeconds)
                p_coroutine.m_resumeTime = Time.s_time + ((WaitForSeconds)wait).m_seconds;
            else if (wait is Coroutine && !((Coroutine)wait).m_done)
                ((Coroutine)wait).m_waiters.Add(p_coroutine);
        }

        static void ResumeCoroutines(bool p_endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.m_stopped || c.m_done)
                    continue;
                if (!c.m_owner)
                {
                    StopCoroutines(c.m_owner, null);
                    continue;
                }
                object wait = c.m_wait;
                bool ready;
                // WaitForFixedUpdate has no case of its own and falls to the final branch, so it
                // resumes after a later frame's Update like a null yield, not after the next
                // FixedUpdate as in Unity.
                if (wait is WaitForEndOfFrame)
                    ready = p_endOfFrame;
                else if (p_endOfFrame || Time.s_frameCount <= c.m_waitFrame)
                    ready = false;
                else if (wait is WaitForSeconds)
                    ready = Time.s_time + Epsilon >= c.m_resumeTime;
                else if (wait is Coroutine)
                    ready = ((Coroutine)wait).m_done;
                else if (wait is WWW)
                    ready = ((WWW)wait).isDone;
                else if (wait is AsyncOperation)
                    ready = ((AsyncOperation)wait).isDone;
                else
                    ready = true;
                if (ready)
                    Advance(c);
            }
        }


        internal static AsyncOperation QueueLevelLoad(string p_name, int p_index, bool p_additive)
        {
            if (p_name == null)
                p_name = Levels != null && p_index >= 0 && p_index < Levels.Length ? Levels[p_index] : null;
            else if (Levels != null)
                p_index = Array.IndexOf(Levels, p_name);
            // With no Levels list set, any named level is accepted and its index is left as
            // passed, unlike Unity, which refuses a level that is not in the build settings.
            if (p_name == null || Levels != null && p_index < 0)
            {
                Debug.LogError("Level '" + p_name + "' (" + p_index + ") couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            LevelLoad load = new LevelLoad { name = p_name, index = p_index, additive = p_additive, operation = new AsyncOperation { m_done = false } };
            s_levelLoads.Add(load);
            return load.operation;
        }

        static void LoadLevelNow(LevelLoad p_load)
        {
            if (!p_load.additive)
            {
                foreach (GameObject go in s_gameObjects.ToArray())
                {
                    if (go.transform.m_parent == null && !go.m_dontDestroyOnLoad)
                        DestroyNow(go);
                }
                s_loadedLevelName = p_load.name;
            }
            if (LevelLoading != null)
                Guarded(() => LevelLoading(p_load.name));
            if (!p_load.additive)
            {
                foreach (MonoBehaviour b in s_behaviours.ToArray())
                {
                    if (!b.m_destroyed && b.m_awoken && b.gameObject.activeInHierarchy)
                        Call(b, "OnLevelWasLoaded", p_load.index, false);
                }
            }
            p_load.operation.m_done = true;
        }
    }
}
