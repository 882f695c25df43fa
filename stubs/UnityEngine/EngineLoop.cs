// Stand-in for Unity's player loop (engine): the host's API to build scenes, register prefabs and run frames; written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    /// <summary>Plays Unity's part for the host: scenes, prefabs and the frame loop.</summary>
    public static class EngineLoop {
        internal static readonly List<GameObject> objects = new List<GameObject> ();
        internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject> ();
        internal static readonly List<(MonoBehaviour owner, string name, float at)> invokes = new List<(MonoBehaviour, string, float)> ();
        static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action> ();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo> ();
        static readonly List<Coroutine> Routines = new List<Coroutine> ();
        static readonly List<Object> Doomed = new List<Object> ();
        internal static string pendingScene, sceneName = "";
        static int _frame;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Root objects of the scene and the kept ones, in creation order.</summary>
        public static GameObject[] Roots => objects.FindAll (g => g.transform._parent == null && !g.asset).ToArray ();

        /// <summary>Registers how a scene is built; SceneManager.LoadScene(name) destroys the old roots, then calls build.</summary>
        public static void RegisterScene (string name, Action build) => Scenes[name] = build;

        /// <summary>Turns an object built under an inactive root into a prefab asset that Resources.Load(path) returns.</summary>
        public static void RegisterPrefab (string path, Object prefab) {
            var go = prefab as GameObject ?? ((Component) prefab).gameObject;
            Detach (go.transform);
            go.asset = true;
            go.self = true;
            prefabs[path] = go;
        }

        /// <summary>One frame: time, Start, Update, coroutines and Invoke, LateUpdate, destroys, scene load.</summary>
        public static void Step (float deltaTime) {
            _frame++;
            // Time.deltaTime has no cap here. Unity limits it to Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            // realtimeSinceStartup grows by the unscaled step the host passes in. In Unity it
            // follows wall-clock time.
            Time.realtimeSinceStartup += deltaTime;
            for (var again = true; again;) {
                again = false;
                foreach (var mb in Behaviours ()) {
                    if (!mb.started && mb.awoken && mb.enabled && mb.go.activeInHierarchy) {
                        mb.started = again = true;
                        var m = FindMethod (mb.GetType (), "Start", false);
                        if (m != null && Call (mb, m, null) is IEnumerator routine) { StartRoutine (mb, routine, null); }
                    }
                }
            }
            Broadcast ("Update");
            foreach (var c in Routines.ToArray ()) {
                if (!c.done && c.owner.destroyed) { c.done = true; }
                if (c.done || c.frame == _frame || (c.waitFor != null && !c.waitFor.done) || Time.time < c.waitUntil) { continue; }
                c.waitFor = null;
                Advance (c);
            }
            Routines.RemoveAll (c => c.done);
            foreach (var i in invokes.ToArray ()) {
                if (i.owner.destroyed) { invokes.Remove (i); } else if (Time.time >= i.at && invokes.Remove (i)) { Message (i.owner, i.name); }
            }
            Broadcast ("LateUpdate");
            DestroyQueued ();
            if (pendingScene != null) {
                var name = pendingScene;
                pendingScene = null;
                if (!Scenes.TryGetValue (name, out var build)) {
                    Debug.LogError ("Scene '" + name + "' is not registered");
                    return;
                }
                foreach (var root in Roots) { if (!root.kept) { DestroyNow (root); } }
                sceneName = name;
                build ();
            }
        }

        /// <summary>Destroys every object (kept ones too), clears time, the scene and cached PlayerPrefs; registrations stay.</summary>
        public static void Reset () {
            Doomed.Clear ();
            foreach (var root in Roots) { DestroyNow (root); }
            Routines.Clear ();
            invokes.Clear ();
            pendingScene = null;
            sceneName = "";
            QuitRequested = false;
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0;
            Time.timeScale = 1;
            PlayerPrefs.Forget ();
        }

        static List<MonoBehaviour> Behaviours () {
            var list = new List<MonoBehaviour> ();
            foreach (var go in objects.ToArray ()) {
                if (!go.activeInHierarchy) { continue; }
                foreach (var c in go.comps) { if (c is MonoBehaviour mb) { list.Add (mb); } }
            }
            return list;
        }

        static void Broadcast (string message) {
            foreach (var mb in Behaviours ()) {
                if (mb.started && mb.enabled && !mb.destroyed && mb.go.activeInHierarchy) { Message (mb, message); }
            }
        }

        internal static MethodInfo FindMethod (Type type, string name, bool withArg) {
            if (!Methods.TryGetValue ((type, name), out var found)) {
                for (var t = type; t != null && found == null; t = t.BaseType) {
                    foreach (var m in t.GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (m.Name == name && m.GetParameters ().Length <= 1 && !m.IsGenericMethodDefinition) { found = m; break; }
                    }
                }
                Methods[(type, name)] = found;
            }
            return found != null && (withArg || found.GetParameters ().Length == 0) ? found : null;
        }

        internal static object Call (Component target, MethodInfo m, object arg) {
            try {
                return m.Invoke (target, m.GetParameters ().Length == 1 ? new[] { arg } : null);
            } catch (TargetInvocationException e) {
                Debug.LogError (e.InnerException);
                return null;
            }
        }

        internal static void Message (MonoBehaviour mb, string name) {
            var m = FindMethod (mb.GetType (), name, false);
            if (m != null) { Call (mb, m, null); }
        }

        internal static void Wake (Component c, bool enable) {
            if (!c.awoken) {
                c.awoken = true;
                if (c is MonoBehaviour mb) { Message (mb, "Awake"); }
            }
            if (c is Behaviour b && b.enabled && !c.destroyed) { b.SetNotified (enable); }
        }

        /// <summary>go's activeInHierarchy has just become on: Awake/OnEnable or OnDisable (and coroutines stop) down the hierarchy.</summary>
        internal static void Notify (GameObject go, bool on) {
            foreach (var c in go.comps.ToArray ()) {
                if (go.activeInHierarchy != on) { return; }
                if (on || c.awoken) { Wake (c, on); }
                if (!on && c is MonoBehaviour mb) { StopRoutines (mb, null); }
            }
            foreach (var t in go.transform.children.ToArray ()) {
                if (t.go.self && !t.go.destroyed) { Notify (t.go, on); }
            }
        }

        internal static Coroutine StartRoutine (MonoBehaviour owner, IEnumerator routine, string name) {
            if (!owner.go.activeInHierarchy) {
                Debug.LogError ("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, name = name, frame = _frame };
            c.stack.Push (routine);
            Routines.Add (c);
            Advance (c);
            return c;
        }

        static void Advance (Coroutine c) {
            c.frame = _frame;
            while (!c.done) {
                if (c.stack.Count == 0) { c.done = true; return; }
                var top = c.stack.Peek ();
                bool more;
                try {
                    more = top.MoveNext ();
                } catch (Exception e) {
                    Debug.LogError (e);
                    c.done = true;
                    return;
                }
                if (c.done) { return; }
                if (!more) { c.stack.Pop (); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push (nested); continue; }
                if (y is WaitForSeconds w) { c.waitUntil = Time.time + w.seconds; }
                if (y is Coroutine other) { c.waitFor = other; }
                // Any other yielded value, WaitForEndOfFrame included, resumes on the next frame
                // here. Unity resumes WaitForEndOfFrame at the end of the same frame.
                return;
            }
        }

        internal static void StopRoutines (MonoBehaviour owner, string name) {
            foreach (var c in Routines) {
                if (c.owner == owner && (name == null || c.name == name)) { c.done = true; }
            }
        }

        internal static void QueueDestroy (Object obj) {
            if (!(obj is null) && !obj.destroyed && !Doomed.Contains (obj)) { Doomed.Add (obj); }
        }

        static void DestroyQueued () {
            for (; Doomed.Count > 0; Doomed.RemoveAt (0)) { DestroyNow (Doomed[0]); }
        }

        static void DestroyNow (Object o) {
            if (o.destroyed) { return; }
            // A Transform is removed like any other component here. Unity refuses to destroy a
            // Transform and logs an error.
            if (o is Component c) {
                if (c is Behaviour b && b.notified) { b.SetNotified (false); }
                if (c is MonoBehaviour mb) {
                    StopRoutines (mb, null);
                    if (mb.awoken) { Message (mb, "OnDestroy"); }
                }
                c.destroyed = true;
                c.go.comps.Remove (c);
                return;
            }
            var go = (GameObject) o;
            // Destroying a prefab asset silently does nothing here. Unity logs an error and
            // refuses to destroy assets.
            if (go.asset) { return; }
            if (go.activeInHierarchy) {
                go.self = false;
                Notify (go, false);
            }
            var all = go.GetComponentsInChildren<Component> (true);
            foreach (var mb in all) {
                if (mb is MonoBehaviour b && b.awoken && !b.destroyed) { StopRoutines (b, null); Message (b, "OnDestroy"); }
            }
            foreach (var comp in all) { comp.destroyed = comp.go.destroyed = true; }
            objects.RemoveAll (g => g.destroyed);
            Detach (go.transform);
        }

        static void Detach (Transform t) {
            t._parent?.children.Remove (t);
            t._parent = null;
        }
    }
}
