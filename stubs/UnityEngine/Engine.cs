// Stand-in for the Unity engine's player loop. Not part of Unity's API: the host example and the
// tests drive the game through it. It sends the messages Unity sends (found by name, public or
// not), runs coroutines, destroys objects at the end of the frame and loads scenes that the host
// registered. The loop runs in real time (the host) or is stepped by a fixed time (tests).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> allGameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<Component, BehaviourState> states = new Dictionary<Component, BehaviourState>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        private static readonly List<KeyValuePair<float, Action>> laterActions = new List<KeyValuePair<float, Action>>();
        private static string pendingScene;
        internal static bool inFixedStep;
        internal static int mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;

        public static string dataPath { get; private set; }
        public static string activeScene { get; private set; } = "";
        public static bool quitRequested { get; internal set; }

        private class BehaviourState
        {
            public bool awoken, started, enabledNotified;
            public Action update, fixedUpdate, lateUpdate;
        }

        // Starts the engine with its data folder (persistentDataPath and PlayerPrefs live there).
        public static void Init(string dataFolder)
        {
            Reset();
            mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            dataPath = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(dataPath);
            PlayerPrefs.Reload();
        }

        // Forgets every object, coroutine and registered scene (tests start from a clean engine).
        public static void Reset()
        {
            foreach (GameObject go in allGameObjects.ToList())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            allGameObjects.Clear();
            behaviours.Clear();
            states.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            laterActions.Clear();
            sceneBuilders.Clear();
            pendingScene = null;
            activeScene = "";
            quitRequested = false;
            Time.Reset();
            Input.Reset();
        }

        public static void RegisterScene(string name, Action builder) { sceneBuilders[name] = builder; }

        // Loads a registered scene at once (the host's first scene).
        public static void LoadSceneNow(string name)
        {
            pendingScene = null;
            foreach (GameObject go in allGameObjects.ToList())
            {
                if (!go.destroyed && go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            }
            activeScene = name;
            if (!sceneBuilders.TryGetValue(name, out Action builder))
                throw new InvalidOperationException("Scene '" + name + "' couldn't be loaded because it has not been registered.");
            builder();
        }

        internal static void RequestScene(string name)
        {
            if (!sceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            pendingScene = name;
        }

        #region Messages

        internal static void Register(Component component)
        {
            if (component is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                var state = new BehaviourState();
                state.update = MakeAction(mb, "Update");
                state.fixedUpdate = MakeAction(mb, "FixedUpdate");
                state.lateUpdate = MakeAction(mb, "LateUpdate");
                states[mb] = state;
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            if (messageCache.TryGetValue((type, name), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsAbstract);
                if (found != null) break;
            }
            messageCache[(type, name)] = found;
            return found;
        }

        private static Action MakeAction(MonoBehaviour target, string name)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null || m.GetParameters().Length != 0 || m.ReturnType != typeof(void)) return null;
            return (Action)Delegate.CreateDelegate(typeof(Action), target, m);
        }

        // Sends a message by name to one behaviour, as Unity does (IEnumerator messages run as coroutines).
        public static bool Send(MonoBehaviour target, string name, params object[] args)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return false;
            object[] callArgs = m.GetParameters().Length == 0 ? new object[0] : args.Take(1).ToArray();
            try
            {
                object result = m.Invoke(target, callArgs);
                if (result is IEnumerator routine) StartCoroutine(target, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }

        // Sends a message to every live behaviour of a game object.
        public static void SendToObject(GameObject go, string name, params object[] args)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled) Send(mb, name, args);
            }
        }

        // Sends a message to every live, active behaviour.
        public static void Broadcast(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.destroyed && mb.isActiveAndEnabled) Send(mb, name, args);
            }
        }

        // Brings a hierarchy's behaviours up to date with its active state: Awake, OnEnable, OnDisable.
        internal static void RefreshActivation(GameObject root, bool recurse = true)
        {
            IEnumerable<Transform> transforms = recurse ? root.transform.SelfAndDescendants() : new[] { root.transform };
            foreach (Transform t in transforms.ToList())
            {
                GameObject go = t.gameObject;
                if (go.destroyed) continue;
                bool activeInHierarchy = go.activeInHierarchy;
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (mb.destroyed || !states.TryGetValue(mb, out BehaviourState state)) continue;
                    if (activeInHierarchy && !state.awoken)
                    {
                        state.awoken = true;
                        Send(mb, "Awake");
                        if (mb.destroyed || !go.activeInHierarchy) continue;
                    }
                    bool shouldBeEnabled = go.activeInHierarchy && mb.enabled;
                    if (shouldBeEnabled && !state.enabledNotified)
                    {
                        state.enabledNotified = true;
                        Send(mb, "OnEnable");
                    }
                    else if (!shouldBeEnabled && state.enabledNotified)
                    {
                        state.enabledNotified = false;
                        Send(mb, "OnDisable");
                    }
                }
                if (!go.activeInHierarchy) StopCoroutines(c => c.owner.gameObject == go);
            }
        }

        #endregion

        #region Destroying

        internal static void QueueDestroy(Object obj, float delay)
        {
            if (obj.destroyQueued) return;
            if (delay <= 0) obj.destroyQueued = true;
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList())
                {
                    if (!(c is Transform)) DestroyComponent(c);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                go.transform.destroyed = true;
                go.destroyed = true;
                allGameObjects.Remove(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && states.TryGetValue(mb, out BehaviourState state))
            {
                if (state.enabledNotified)
                {
                    state.enabledNotified = false;
                    Send(mb, "OnDisable");
                }
                StopAllCoroutines(mb);
                if (state.awoken) Send(mb, "OnDestroy");
                states.Remove(mb);
                behaviours.Remove(mb);
            }
            c.destroyed = true;
            c.gameObject.components.Remove(c);
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            StopCoroutines(c => c.owner == owner && c.routine == routine);
        }

        internal static void StopCoroutine(Coroutine routine)
        {
            if (routine != null) StopCoroutines(c => c == routine);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner) { StopCoroutines(c => c.owner == owner); }

        private static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(which).ToList())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        // Runs a coroutine until it yields something to wait for, or ends.
        private static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.Finish();
                    coroutines.Remove(c);
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0)
                    {
                        c.Finish();
                        coroutines.Remove(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.Wait(current);
                return;
            }
        }

        private static void ResumeCoroutines(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && ready(c)) Advance(c);
            }
        }

        #endregion

        #region The loop

        // Runs one frame of dt seconds: Start, FixedUpdate steps, Update, coroutines, LateUpdate,
        // end of frame, destroys and a requested scene load.
        public static void Step(float dt)
        {
            Time.BeginFrame(dt);
            Input.BeginFrame();
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                inFixedStep = true;
                foreach (MonoBehaviour mb in behaviours.ToList()) Call(mb, s => s.fixedUpdate);
                ResumeCoroutines(c => c.waitKind == Coroutine.WaitKind.FixedUpdate);
                inFixedStep = false;
            }
            foreach (MonoBehaviour mb in behaviours.ToList()) Call(mb, s => s.update);
            ResumeCoroutines(c => c.IsReadyAfterUpdate());
            RunDueActions();
            foreach (MonoBehaviour mb in behaviours.ToList()) Call(mb, s => s.lateUpdate);
            ResumeCoroutines(c => c.waitKind == Coroutine.WaitKind.EndOfFrame);
            ProcessDestroys();
            if (pendingScene != null) LoadSceneNow(pendingScene);
        }

        private static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (MonoBehaviour mb in behaviours.ToList())
                {
                    if (mb.destroyed || !states.TryGetValue(mb, out BehaviourState state)) continue;
                    if (!state.started && state.awoken && mb.isActiveAndEnabled)
                    {
                        state.started = true;
                        any = true;
                        Send(mb, "Start");
                    }
                }
            }
        }

        // Runs an action in the first frame whose game time is seconds past now: the stand-ins'
        // later answers (store, sign-in) and animation events.
        internal static void RunLater(float seconds, Action action)
        {
            laterActions.Add(new KeyValuePair<float, Action>(Time.time + seconds, action));
        }

        private static void RunDueActions()
        {
            foreach (var entry in laterActions.ToList())
            {
                if (entry.Key > Time.time) continue;
                laterActions.Remove(entry);
                try
                {
                    entry.Value();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void Call(MonoBehaviour mb, Func<BehaviourState, Action> message)
        {
            if (mb.destroyed || !states.TryGetValue(mb, out BehaviourState state) || !state.started || !mb.isActiveAndEnabled) return;
            Action action = message(state);
            if (action == null) return;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private static void ProcessDestroys()
        {
            foreach (var entry in destroyQueue.ToList())
            {
                if (entry.Value <= Time.time)
                {
                    destroyQueue.Remove(entry);
                    DestroyNow(entry.Key);
                }
            }
        }

        // Sends OnApplicationQuit and saves PlayerPrefs, as Unity does when the player quits.
        public static void Quit()
        {
            Broadcast("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        #endregion
    }

    // Makes a copy of an object's whole hierarchy, remapping references inside it to the copies,
    // and copying the fields Unity serializes.
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent)
        {
            GameObject rootGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            GameObject cloneRoot = CloneHierarchy(rootGo, parent, map);
            cloneRoot.name = rootGo.name + "(Clone)";
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
            }
            foreach (Transform t in cloneRoot.transform.SelfAndDescendants())
            {
                foreach (Component c in t.gameObject.components.ToList())
                {
                    if (!(c is Transform)) Engine.Register(c);
                }
            }
            Engine.RefreshActivation(cloneRoot);
            return (Object)map[original];
        }

        private static GameObject CloneHierarchy(GameObject original, Transform parent, Dictionary<object, object> map)
        {
            Transform t = (Transform)Activator.CreateInstance(original.transform.GetType(), true);
            var go = new GameObject(original.name, original.activeSelf, t) { layer = original.layer, tag = original.tag };
            CopyFields(original.transform, t, original.transform.GetType(), map);
            t.localPosition = original.transform.localPosition;
            t.localRotation = original.transform.localRotation;
            t.localScale = original.transform.localScale;
            map[original] = go;
            map[original.transform] = t;
            if (parent != null)
            {
                t.parentTransform = parent;
                parent.children.Add(t);
            }
            foreach (Component c in original.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledSilently(b.enabled);
            }
            foreach (Transform child in original.transform.children) CloneHierarchy(child.gameObject, t, map);
            return go;
        }

        private static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f)) continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            // A null field stays null in the clone here. Unity keeps no null for the serializable
            // classes, arrays and lists it serializes, so its clone gets an empty one instead.
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object copy) ? copy : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(Remap(item, map));
                return list;
            }
            if (type.IsValueType) return value;
            if (type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
            {
                object copy = Activator.CreateInstance(type);
                CopyFields(value, copy, type, map);
                return copy;
            }
            // An instance of a class not marked serializable is shared with the original here.
            // Unity doesn't serialize such a field, so its clone keeps the value its own
            // initializer gave.
            return value;
        }
    }
}
