// Stand-in for Unity's Component, Behaviour, MonoBehaviour and coroutines (engine), written for this project.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object {
        internal GameObject go;
        internal bool awoken;

        /// <summary>The object this is attached to.</summary>
        public GameObject gameObject => go;

        /// <summary>The object's transform.</summary>
        public Transform transform => go.transform;

        /// <summary>See GameObject.GetComponent.</summary>
        public T GetComponent<T> () => go.GetComponent<T> ();

        /// <summary>See GameObject.GetComponentInChildren.</summary>
        public T GetComponentInChildren<T> (bool includeInactive = false) => go.GetComponentInChildren<T> (includeInactive);

        /// <summary>See GameObject.GetComponentsInChildren.</summary>
        public T[] GetComponentsInChildren<T> (bool includeInactive = false) => go.GetComponentsInChildren<T> (includeInactive);

        /// <summary>See GameObject.GetComponentInParent.</summary>
        public T GetComponentInParent<T> (bool includeInactive = false) => go.GetComponentInParent<T> (includeInactive);
    }

    /// <summary>A component that can be enabled and disabled.</summary>
    public class Behaviour : Component {
        internal bool on = true, notified;

        /// <summary>Enabled state; OnEnable/OnDisable run when toggled on an active object.</summary>
        public bool enabled {
            get { return on; }
            set {
                if (on == value) { return; }
                on = value;
                if (go != null && awoken && go.activeInHierarchy) { SetNotified (value); }
            }
        }

        internal void SetNotified (bool state) {
            if (notified == state) { return; }
            notified = state;
            OnStateChanged (state);
        }

        internal virtual void OnStateChanged (bool state) { }
    }

    /// <summary>Base of game scripts: messages by name, coroutines, Invoke.</summary>
    public class MonoBehaviour : Behaviour {
        internal bool started;

        internal override void OnStateChanged (bool state) => EngineLoop.Message (this, state ? "OnEnable" : "OnDisable");

        /// <summary>Runs a coroutine; the first step runs at once.</summary>
        public Coroutine StartCoroutine (IEnumerator routine) => EngineLoop.StartRoutine (this, routine, null);

        /// <summary>Runs the named coroutine method (with an optional argument).</summary>
        public Coroutine StartCoroutine (string methodName, object value = null) {
            var m = EngineLoop.FindMethod (GetType (), methodName, true);
            var routine = m == null ? null : EngineLoop.Call (this, m, value) as IEnumerator;
            if (routine == null) {
                Debug.LogError ("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return EngineLoop.StartRoutine (this, routine, methodName);
        }

        /// <summary>Stops the coroutines started with that name.</summary>
        public void StopCoroutine (string methodName) => EngineLoop.StopRoutines (this, methodName);

        /// <summary>Calls the named method after time seconds (scaled).</summary>
        public void Invoke (string methodName, float time) => EngineLoop.invokes.Add ((this, methodName, Time.time + time));

        /// <summary>Cancels every pending Invoke of this behaviour.</summary>
        public void CancelInvoke () => EngineLoop.invokes.RemoveAll (i => i.owner == this);

        /// <summary>Cancels the pending Invokes of that method of this behaviour.</summary>
        public void CancelInvoke (string methodName) => EngineLoop.invokes.RemoveAll (i => i.owner == this && i.name == methodName);
    }

    /// <summary>A running coroutine; yield it to wait for its end.</summary>
    public sealed class Coroutine {
        internal MonoBehaviour owner;
        internal string name;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator> ();
        internal float waitUntil;
        internal Coroutine waitFor;
        internal int frame;
        internal bool done;
    }

    /// <summary>Waits the given scaled seconds in a coroutine.</summary>
    public sealed class WaitForSeconds {
        internal readonly float seconds;

        /// <summary>Waits seconds of game time.</summary>
        public WaitForSeconds (float seconds) => this.seconds = seconds;
    }
}
