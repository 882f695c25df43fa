// Stand-in for Unity's GameObject (engine), written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>A scene object: a transform, components, an active state.</summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> comps = new List<Component> ();
        internal bool self = true, asset, kept;
        readonly Transform _transform;

        /// <summary>A new active root object in the scene.</summary>
        public GameObject () : this ("New Game Object") { }

        /// <summary>A new active root object with that name.</summary>
        public GameObject (string name) {
            objName = name;
            _transform = new Transform ();
            Attach (_transform);
            _transform.awoken = true;
            EngineLoop.objects.Add (this);
        }

        /// <summary>The object's transform.</summary>
        public Transform transform => _transform;

        /// <summary>This object (as Component.gameObject).</summary>
        public GameObject gameObject => this;

        /// <summary>Layer index (see LayerMask.NameToLayer).</summary>
        public int layer { get; set; }

        /// <summary>Tag ("MainCamera" marks Camera.main).</summary>
        public string tag { get; set; } = "Untagged";

        /// <summary>The object's own active flag.</summary>
        public bool activeSelf => self;

        /// <summary>Active with all its parents (prefab assets never are).</summary>
        public bool activeInHierarchy {
            get {
                if (destroyed || !self) { return false; }
                var p = _transform._parent;
                return p == null ? !asset : p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>Activates or deactivates; OnEnable/OnDisable run down the hierarchy.</summary>
        public void SetActive (bool value) {
            if (self == value || destroyed) { return; }
            var before = activeInHierarchy;
            self = value;
            if (before != activeInHierarchy) { EngineLoop.Notify (this, !before); }
        }

        internal void Attach (Component c) {
            c.go = this;
            comps.Add (c);
        }

        /// <summary>Adds a component (and those it requires); Awake/OnEnable at once if active.</summary>
        public T AddComponent<T> () where T : Component { return (T) AddComponent (typeof (T)); }

        /// <summary>Adds a component of that type.</summary>
        public Component AddComponent (Type componentType) {
            foreach (RequireComponent r in componentType.GetCustomAttributes (typeof (RequireComponent), true)) {
                if (GetComponent (r.type) == null) { AddComponent (r.type); }
            }
            var c = (Component) Activator.CreateInstance (componentType, true);
            Attach (c);
            if (activeInHierarchy) { EngineLoop.Wake (c, true); }
            return c;
        }

        /// <summary>First component of that type, or null.</summary>
        public Component GetComponent (Type type) {
            foreach (var c in comps) { if (type.IsInstanceOfType (c)) { return c; } }
            return null;
        }

        /// <summary>First component that is a T.</summary>
        public T GetComponent<T> () {
            foreach (var c in comps) { if (c is T t) { return t; } }
            return default (T);
        }

        /// <summary>First T on this object or its descendants (active ones unless includeInactive).</summary>
        public T GetComponentInChildren<T> (bool includeInactive = false) {
            var all = GetComponentsInChildren<T> (includeInactive);
            return all.Length > 0 ? all[0] : default (T);
        }

        /// <summary>Every T on this object and its descendants, depth first.</summary>
        public T[] GetComponentsInChildren<T> (bool includeInactive = false) {
            var list = new List<T> ();
            Collect (this, includeInactive, list);
            return list.ToArray ();
        }

        static void Collect<T> (GameObject go, bool inactive, List<T> list) {
            if (!inactive && !go.activeInHierarchy) { return; }
            foreach (var c in go.comps) { if (c is T t) { list.Add (t); } }
            foreach (var child in go._transform.children) { Collect (child.gameObject, inactive, list); }
        }

        /// <summary>First T on this object or its ancestors.</summary>
        public T GetComponentInParent<T> (bool includeInactive = false) {
            for (var t = _transform; t != null; t = t._parent) {
                if (!includeInactive && !t.gameObject.activeInHierarchy) { continue; }
                var c = t.gameObject.GetComponent<T> ();
                if (c != null) { return c; }
            }
            return default (T);
        }

        /// <summary>Calls the named method on every MonoBehaviour of this (active) object.</summary>
        public void SendMessage (string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) {
            if (!activeInHierarchy) { return; }
            var found = false;
            foreach (var c in comps.ToArray ()) {
                var m = c is MonoBehaviour ? EngineLoop.FindMethod (c.GetType (), methodName, true) : null;
                if (m != null && !c.destroyed) {
                    found = true;
                    EngineLoop.Call (c, m, value);
                }
            }
            if (!found && options == SendMessageOptions.RequireReceiver) {
                Debug.LogError ("SendMessage " + methodName + " has no receiver!");
            }
        }
    }
}
