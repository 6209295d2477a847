// Stand-in only (no Unity counterpart): the host side of the engine. The host registers scenes and prefabs and calls
// Step once a frame; Step runs pending scene loads, Start, the main-thread queue, FixedUpdate (+ trigger physics),
// Update, coroutines and Invoke, LateUpdate, end-of-frame coroutines and deferred Destroy. Engine messages are found by
// reflection (most-derived declaration, private ones of base classes too) and sent to every Behaviour.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_components = new List<Component>();
        static List<Behaviour> s_startQueue = new List<Behaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        internal static readonly List<string> s_sceneNames = new List<string>();
        internal static readonly List<PendingLoad> s_pendingLoads = new List<PendingLoad>();
        internal static string s_loadedLevelName = "";
        internal static int s_loadedLevel;
        static bool s_quitSent;
        static string s_dataPath, s_persistentPath, s_resourcesPath;

        public static readonly ConcurrentQueue<Action> MainThreadQueue = new ConcurrentQueue<Action>();
        public static bool QuitRequested { get; set; }

        public static void Post(Action a) { if (a != null) MainThreadQueue.Enqueue(a); }

        public static string DataPath
        {
            get { return s_dataPath ?? (s_dataPath = DefaultDataPath()); }
            set { s_dataPath = value; }
        }

        public static string PersistentDataPath
        {
            get
            {
                // The persistent data folder here is one fixed path under the system temp
                // directory, shared by every program that uses this code, and it is created again
                // on each read. Unity's Application.persistentDataPath is a per-company,
                // per-product folder.
                if (s_persistentPath == null) s_persistentPath = Path.Combine(Path.GetTempPath(), "unity-standin", "persistent").Replace('\\', '/');
                Directory.CreateDirectory(s_persistentPath);
                return s_persistentPath;
            }
            set { s_persistentPath = value; }
        }

        public static string ResourcesPath
        {
            get { return s_resourcesPath ?? Path.Combine(DataPath, "Resources"); }
            set { s_resourcesPath = value; }
        }

        // <repo>/src/Assets when run from inside the repository, else <program folder>/Assets
        static string DefaultDataPath()
        {
            // The default data path comes from walking up from the program's base directory until
            // a folder holding src/Game.csproj is found. Unity's Application.dataPath is instead
            // the project's Assets folder in the editor, or the player's data folder in a build.
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj")))
                    return Path.Combine(d.FullName, "src", "Assets").Replace('\\', '/');
            return Path.Combine(AppContext.BaseDirectory, "Assets").Replace('\\', '/');
        }

        // ---- registries ----

        internal static void Register(GameObject go) { s_objects.Add(go); }

        internal static bool IsAsset(GameObject go) { return go.transform.root.m_gameObject.m_isAsset; }

        internal static List<GameObject> LiveObjects()
        {
            var list = new List<GameObject>(s_objects.Count);
            foreach (var go in s_objects) if (!go.m_destroyed && !IsAsset(go)) list.Add(go);
            return list;
        }

        internal static IEnumerable<Component> LiveComponents(Type type, bool includeInactive)
        {
            foreach (var go in LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- messages ----

        internal sealed class Message { public MethodInfo zero, one; public Type oneType; }

        static readonly Dictionary<Type, Dictionary<string, Message>> s_methods = new Dictionary<Type, Dictionary<string, Message>>();

        // the instance methods of that name (no or one parameter, any accessibility) on the most-derived type declaring one
        static Message Methods(Type type, string name)
        {
            lock (s_methods)
            {
                Dictionary<string, Message> byName;
                if (!s_methods.TryGetValue(type, out byName)) s_methods[type] = byName = new Dictionary<string, Message>();
                Message found;
                if (byName.TryGetValue(name, out found)) return found;
                found = new Message();
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (var t = type; t != null && t != typeof(Object) && found.zero == null && found.one == null; t = t.BaseType)
                    foreach (var m in t.GetMethods(flags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        var ps = m.GetParameters();
                        if (ps.Length == 0 && found.zero == null) found.zero = m;
                        else if (ps.Length == 1 && found.one == null) { found.one = m; found.oneType = ps[0].ParameterType; }
                    }
                return byName[name] = found;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name) { var m = Methods(type, name); return m.zero ?? m.one; }

        // calls a message on one component; an IEnumerator result runs as a coroutine; exceptions are logged
        internal static bool Call(Component c, string name, object arg, bool hasArg)
        {
            var msg = Methods(c.GetType(), name);
            // with no value sent only a parameterless method is called; a one-parameter one is a mismatch, as Unity reports it
            var m = hasArg ? (msg.one ?? msg.zero) : msg.zero;
            if (m == null && msg.one != null)
            {
                Debug.LogError("Failed to call function " + name + " of class " + c.GetType().Name + "\nCalling function " + name + " with no parameters but the function requires 1.");
                return true;
            }
            if (m == null) return false;
            object[] args = null;
            if (m == msg.one)
            {
                var pt = msg.oneType;
                args = new object[] { arg != null && !pt.IsInstanceOfType(arg) ? Convert(arg, pt) : arg ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
            }
            try
            {
                var r = m.Invoke(c, args) as IEnumerator;
                var mb = c as MonoBehaviour;
                if (r != null && mb != null) mb.StartCoroutineNamed(r, null);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        static object Convert(object v, Type t)
        {
            try { return System.Convert.ChangeType(v, t); } catch { return t.IsValueType ? Activator.CreateInstance(t) : null; }
        }

        internal static bool SendMessageTo(GameObject go, string name, object value)
        {
            bool found = false;
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.m_components.ToArray())
                if (!c.m_destroyed && c is Behaviour) found |= Call(c, name, value, value != null);
            return found;
        }

        static void Broadcast(string name, object arg, bool hasArg)
        {
            foreach (var c in s_components.ToArray())
                if (!c.m_destroyed && c.m_awoken && c is Behaviour && c.m_gameObject.activeInHierarchy) Call(c, name, arg, hasArg);
        }

        // ---- life cycle ----

        static int s_deferDepth;
        static List<Component> s_deferred = new List<Component>();

        internal static void ComponentAdded(Component c)
        {
            s_components.Add(c);
            if (s_deferDepth > 0) { c.m_deferred = true; s_deferred.Add(c); return; }
            Activate(c);
        }

        // Awake once when first active, then OnEnable when active and enabled
        internal static void Activate(Component c)
        {
            if (c.m_destroyed || c.m_deferred) return;
            var go = c.m_gameObject;
            if (go == null || !go.activeInHierarchy) return;
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, "Awake", null, false);
                if (c.m_destroyed || !go.activeInHierarchy) return;
            }
            var b = c as Behaviour;
            if (b != null && b.m_enabled && !b.m_enableSent)
            {
                b.m_enableSent = true;
                Call(b, "OnEnable", null, false);
                if (!b.m_started) s_startQueue.Add(b);
            }
        }

        internal static void SendDisable(Component c)
        {
            var b = c as Behaviour;
            if (b == null || !b.m_enableSent) return;
            b.m_enableSent = false;
            Call(b, "OnDisable", null, false);
        }

        static void Subtree(GameObject go, List<GameObject> into, bool activeOnly)
        {
            into.Add(go);
            foreach (var t in go.transform.m_children.ToArray())
                if (!activeOnly || t.m_gameObject.m_activeSelf) Subtree(t.m_gameObject, into, activeOnly);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            var list = new List<GameObject>();
            Subtree(go, list, true);
            foreach (var g in list)
                foreach (var c in g.m_components.ToArray())
                {
                    if (nowActive) Activate(c);
                    else SendDisable(c);
                }
            if (!nowActive)
                foreach (var co in s_coroutines.ToArray()) if (!co.m_done && !co.OwnerAlive) co.Stop();
        }

        // runs a build (scene or prefab factory) with Awake held back; fills the serialized fields of what it made
        static List<Component> RunDeferred(Action build, IEnumerable<Component> alsoFill)
        {
            var saved = s_deferred;
            s_deferred = new List<Component>();
            s_deferDepth++;
            List<Component> made;
            try
            {
                if (build != null)
                {
                    try { build(); }
                    catch (Exception e) { Debug.LogException(e); }
                }
                var fill = new List<Component>(s_deferred);
                if (alsoFill != null) fill.AddRange(alsoFill);
                FillSerializedFields(fill);
            }
            finally
            {
                s_deferDepth--;
                made = s_deferred;
                s_deferred = saved;
            }
            foreach (var c in made) c.m_deferred = false;
            return made;
        }

        // ---- destroy ----

        internal static void DestroyLater(Object o, float t)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(o, t > 0f ? Time.s_time + t : float.NegativeInfinity));
        }

        static void FlushDestroyQueue()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_destroyQueue.Count; i++)
                    if (s_destroyQueue[i].Value <= Time.s_time) { due.Add(s_destroyQueue[i].Key); s_destroyQueue.RemoveAt(i--); }
                if (due.Count == 0) return;
                foreach (var o in due) DestroyNow(o, false);
            }
        }

        internal static void DestroyNow(Object o, bool allowDestroyingAssets)
        {
            if (o == null) return;
            var go = o as GameObject;
            var c = o as Component;
            if ((go != null || c != null) && !allowDestroyingAssets && IsAsset(go ?? c.m_gameObject))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (go != null) DestroyGameObject(go);
            else if (c is Transform) Debug.LogError("Can't destroy Transform component of '" + c.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (c != null) DestroyComponent(c);
            else o.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            var list = new List<GameObject>();
            Subtree(go, list, false);
            foreach (var g in list) foreach (var c in g.m_components.ToArray()) SendDisable(c);
            foreach (var g in list)
                foreach (var c in g.m_components.ToArray())
                    if (c.m_awoken && !c.m_destroyed) Call(c, "OnDestroy", null, false);
            foreach (var g in list)
            {
                foreach (var c in g.m_components) c.m_destroyed = true;
                g.m_destroyed = true;
            }
            var t = go.transform;
            if ((object)t.m_parent != null) { t.m_parent.m_children.RemoveAt(t.m_parent.IndexOfChild(t)); t.m_parent = null; }
            foreach (var co in s_coroutines.ToArray()) if (!co.m_done && co.m_owner.m_destroyed) co.Stop();
        }

        static void DestroyComponent(Component c)
        {
            SendDisable(c);
            if (c.m_awoken) Call(c, "OnDestroy", null, false);
            c.m_destroyed = true;
            c.m_gameObject.m_components.RemoveAll(x => ReferenceEquals(x, c));
            foreach (var co in s_coroutines.ToArray()) if (!co.m_done && co.m_owner == c) co.Stop();
        }

        // ---- coroutines and Invoke ----

        internal static void AddCoroutine(Coroutine co) { s_coroutines.Add(co); }

        internal static List<Coroutine> CoroutinesOf(MonoBehaviour owner)
        {
            var list = new List<Coroutine>();
            foreach (var co in s_coroutines) if (co.m_owner == (object)owner && !co.m_done) list.Add(co);
            return list;
        }

        class Invocation
        {
            public MonoBehaviour owner;
            public string name;
            public float due, rate;
            public bool cancelled;
        }

        static readonly List<Invocation> s_invokes = new List<Invocation>();

        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float rate)
        {
            s_invokes.Add(new Invocation { owner = owner, name = name, due = Time.s_time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (var i in s_invokes) if (i.owner == (object)owner && (name == null || i.name == name)) i.cancelled = true;
            s_invokes.RemoveAll(i => i.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            foreach (var i in s_invokes) if (!i.cancelled && i.owner == (object)owner && (name == null || i.name == name)) return true;
            return false;
        }

        static void RunInvokes()
        {
            foreach (var i in s_invokes.ToArray())
            {
                if (i.cancelled || i.due > Time.s_time) continue;
                if (i.owner.m_destroyed) { i.cancelled = true; continue; }
                if (i.rate > 0f) i.due += i.rate; else i.cancelled = true;
                if (!Call(i.owner, i.name, null, false))
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
            }
            s_invokes.RemoveAll(i => i.cancelled);
        }

        // ---- scenes ----

        internal class PendingLoad
        {
            public string name;
            public bool additive;
            public AsyncOperation op;
            public int frame;
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!s_scenes.ContainsKey(name)) s_sceneNames.Add(name);
            s_scenes[name] = build;
        }

        internal static string SceneName(int index) { return index >= 0 && index < s_sceneNames.Count ? s_sceneNames[index] : "#" + index; }

        internal static AsyncOperation QueueLoad(string name, bool additive)
        {
            var op = new AsyncOperation();
            s_pendingLoads.Add(new PendingLoad { name = name, additive = additive, op = op, frame = Time.s_frameCount });
            return op;
        }

        // loads requested before this frame happen now, in order; allowSceneActivation = false holds the queue at 0.9
        static void ProcessLoads()
        {
            while (s_pendingLoads.Count > 0)
            {
                var p = s_pendingLoads[0];
                if (p.frame >= Time.s_frameCount) return;
                if (!p.op.allowSceneActivation) { p.op.m_progress = 0.9f; return; }
                s_pendingLoads.RemoveAt(0);
                LoadNow(p.name, p.additive);
                p.op.m_isDone = true;
            }
        }

        static void LoadNow(string name, bool additive)
        {
            Action build;
            // A scene name that was never registered still counts as a load here. For a
            // non-additive load, the current objects are destroyed, the level name is set and the
            // index becomes -1. Unity instead logs an error for a scene missing from the build
            // settings and loads nothing.
            if (!s_scenes.TryGetValue(name, out build)) Debug.Log("Scene '" + name + "' is not registered; it loads as an empty scene.");
            if (!additive)
            {
                foreach (var go in s_objects.ToArray())
                    if (!go.m_destroyed && go.transform.m_parent == null && !go.m_dontDestroy && !go.m_isAsset) DestroyGameObject(go);
                s_loadedLevelName = name;
                s_loadedLevel = s_sceneNames.IndexOf(name);
                Time.s_levelLoadTime = Time.s_time;
                Compact();
            }
            foreach (var c in RunDeferred(build, null)) Activate(c);
            if (!additive) Broadcast("OnLevelWasLoaded", s_loadedLevel, true);
        }

        // ---- prefabs ----

        static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Func<GameObject>> s_factories = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_made = new Dictionary<string, GameObject>();

        public static void RegisterPrefab(string name, GameObject prefab)
        {
            if (prefab == null) return;
            bool wasActive = prefab.activeInHierarchy;
            prefab.m_isAsset = true;
            if (wasActive) ActivationChanged(prefab, false);
            RunDeferred(null, prefab.GetComponentsInChildren(typeof(Component), true));
            s_prefabs[name] = prefab;
        }

        public static void RegisterPrefab(string name, Func<GameObject> make)
        {
            s_factories[name] = make;
            s_made.Remove(name);
        }

        static string LastPart(string path)
        {
            path = path.Replace('\\', '/');
            var s = path.Substring(path.LastIndexOf('/') + 1);
            return s.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase) ? s.Substring(0, s.Length - 7) : s;
        }

        static bool Lookup<T>(Dictionary<string, T> d, string name, out string key)
        {
            key = name;
            if (d.ContainsKey(name)) return true;
            string last = LastPart(name);
            foreach (var k in d.Keys)
                if (string.Equals(LastPart(k), last, StringComparison.OrdinalIgnoreCase)) { key = k; return true; }
            return false;
        }

        // the registered prefab, one made once by its registered factory, or a blank placeholder named after the path
        public static GameObject FindPrefab(string name)
        {
            if (name == null) return null;
            string key;
            GameObject go;
            if (Lookup(s_prefabs, name, out key) && s_prefabs[key] != null) return s_prefabs[key];
            if (Lookup(s_made, name, out key) && s_made[key] != null) return s_made[key];
            if (Lookup(s_factories, name, out key))
            {
                go = null;
                var made = RunDeferred(() => { go = s_factories[key](); }, null);
                if (go != null) go.transform.root.m_gameObject.m_isAsset = true;
                foreach (var c in made) Activate(c);
                s_made[key] = go;
                return go;
            }
            go = new GameObject(LastPart(name));
            go.m_isAsset = true;
            s_made[name] = go;
            return go;
        }

        // ---- the frame ----

        public static void Step(float deltaSeconds = 1f / 30f)
        {
            Time.s_frameCount++;
            Time.s_unscaledDeltaTime = deltaSeconds;
            Time.s_unscaledTime += deltaSeconds;
            Time.s_deltaTime = deltaSeconds * Time.s_timeScale;
            Time.s_time += Time.s_deltaTime;

            ProcessLoads();
            FlushDestroyQueue();
            RunStarts();

            // Posted work (network callbacks) runs after the Starts of the frame, as a plugin's Update would run it.
            Action a;
            for (int n = MainThreadQueue.Count; n > 0 && MainThreadQueue.TryDequeue(out a); n--)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            FlushDestroyQueue();

            int steps = 0;
            // FixedUpdate catch-up is capped at 10 steps per Step, after which the fixed clock
            // jumps to the frame time and the backlog is dropped. Unity limits catch-up through
            // Time.maximumDeltaTime, not a step count. Example: Step(1f) with a 0.02 fixed delta
            // runs 10 FixedUpdates instead of 50, and s_fixedTime becomes s_time.
            while (Time.s_fixedTime + Time.s_fixedDeltaTime <= Time.s_time + 1e-5f && steps < 10)
            {
                Time.s_fixedTime += Time.s_fixedDeltaTime;
                Time.s_inFixedUpdate = true;
                try { RunPhase("FixedUpdate"); } finally { Time.s_inFixedUpdate = false; }
                steps++;
            }
            if (steps == 10) Time.s_fixedTime = Time.s_time;
            try { Physics.UpdateTriggers(); } catch (Exception e) { Debug.LogException(e); }
            FlushDestroyQueue();

            RunPhase("Update");
            FlushDestroyQueue();

            RunInvokes();
            foreach (var co in s_coroutines.ToArray())
                if (!co.m_done && co.ReadyInUpdatePhase()) co.Resume();
            FlushDestroyQueue();

            RunPhase("LateUpdate");
            FlushDestroyQueue();

            foreach (var co in s_coroutines.ToArray())
                if (!co.m_done && co.m_wait == Coroutine.Wait.EndOfFrame) co.Resume();
            FlushDestroyQueue();

            if (QuitRequested && !s_quitSent)
            {
                s_quitSent = true;
                Broadcast("OnApplicationQuit", null, false);
            }
            Compact();
        }

        // Start before the first Update (and FixedUpdate) of each enabled behaviour; also those started by a Start
        static void RunStarts()
        {
            for (int pass = 0; pass < 10 && s_startQueue.Count > 0; pass++)
            {
                var q = s_startQueue;
                s_startQueue = new List<Behaviour>();
                foreach (var b in q)
                {
                    if (b.m_started || b.m_destroyed || !b.m_enableSent) continue;
                    b.m_started = true;
                    Call(b, "Start", null, false);
                }
            }
        }

        static void RunPhase(string message)
        {
            foreach (var c in s_components.ToArray())
            {
                var b = c as Behaviour;
                if (b == null || !b.m_started || !b.m_enableSent || b.m_destroyed) continue;
                Call(b, message, null, false);
            }
        }

        static void Compact()
        {
            s_objects.RemoveAll(g => g.m_destroyed);
            s_components.RemoveAll(c => c.m_destroyed);
            s_coroutines.RemoveAll(c => c.m_done);
        }

        // OnApplicationPause(bool) to every active behaviour, as when the app goes to / comes from the background
        public static void ApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused, true); }

        // for tests: destroys every object (DontDestroyOnLoad ones too) and made prefab, clears frame state and clocks;
        // registered scenes and prefabs stay
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.m_parent == null && !go.m_isAsset) DestroyGameObject(go);
            foreach (var go in s_made.Values) if (go != null) DestroyGameObject(go);
            s_made.Clear();
            Action a;
            while (MainThreadQueue.TryDequeue(out a)) { }
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroyQueue.Clear();
            s_pendingLoads.Clear();
            s_startQueue.Clear();
            s_loadedLevelName = "";
            s_loadedLevel = 0;
            QuitRequested = false;
            s_quitSent = false;
            Time.s_time = Time.s_unscaledTime = Time.s_deltaTime = Time.s_unscaledDeltaTime = Time.s_fixedTime = Time.s_levelLoadTime = 0f;
            Time.s_timeScale = 1f;
            Time.s_fixedDeltaTime = 0.02f;
            Time.s_frameCount = 0;
            Compact();
        }
    }
}
