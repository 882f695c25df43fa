// Stand-in for Unity's Instantiate (engine): clones a hierarchy and remaps references into it; written for this project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine {
    static class Cloner {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone (Object original) {
            var src = original as GameObject ?? ((Component) original).gameObject;
            var map = new Dictionary<object, object> (ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)> ();
            var clone = Tree (src, null, map, pairs);
            foreach (var (from, to) in pairs) { CopyFields (from, to, map); }
            clone.objName = src.objName + "(Clone)";
            clone.transform.localPosition = src.transform.position;
            clone.transform.localRotation = src.transform.rotation;
            clone.self = src.self;
            if (clone.activeInHierarchy) { EngineLoop.Notify (clone, true); }
            return (Object) map[original];
        }

        static GameObject Tree (GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs) {
            var g = new GameObject (src.objName) { layer = src.layer, tag = src.tag };
            g.self = parent != null && src.self;
            Transform st = src.transform, t = g.transform;
            map[src] = g;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null) {
                t._parent = parent;
                parent.children.Add (t);
            }
            foreach (var c in src.comps) {
                if (c is Transform) { continue; }
                var copy = (Component) Activator.CreateInstance (c.GetType (), true);
                g.Attach (copy);
                map[c] = copy;
                pairs.Add ((c, copy));
            }
            foreach (var child in st.children) { Tree (child.go, t, map, pairs); }
            return g;
        }

        // Game scripts: public and [SerializeField] fields, as Unity serializes them; stand-in components: all
        // their fields. Delegates and events are never copied.
        static void CopyFields (Component src, Component dst, Dictionary<object, object> map) {
            var all = src.GetType ().Assembly == typeof (Object).Assembly;
            for (var type = src.GetType (); type != typeof (MonoBehaviour) && type != typeof (Behaviour) && type != typeof (Component); type = type.BaseType) {
                foreach (var f in type.GetFields (Fields)) {
                    if (typeof (Delegate).IsAssignableFrom (f.FieldType) || f.IsDefined (typeof (NonSerializedAttribute))) { continue; }
                    if (!all && (f.IsInitOnly || !(f.IsPublic || f.IsDefined (typeof (SerializeField))))) { continue; }
                    f.SetValue (dst, Convert (f.GetValue (src), map));
                }
            }
            if (src is Behaviour b) { ((Behaviour) dst).on = b.on; }
        }

        // Engine objects inside the source hierarchy become their clones; arrays, lists and plain objects are copied
        // (a delegate inside them is re-pointed at the clone of its target); other values are kept.
        static object Convert (object v, Dictionary<object, object> map) {
            // Structs are returned as they are, so references inside them are not remapped to the
            // clone, unlike Unity.
            if (v == null || v is string || v.GetType ().IsValueType) { return v; }
            if (map.TryGetValue (v, out var done)) { return done; }
            if (v is Object) { return v; }
            if (v is Delegate d) {
                Delegate res = null;
                foreach (var part in d.GetInvocationList ()) {
                    var moved = part.Target is Object t && map.TryGetValue (t, out var nt) ? Delegate.CreateDelegate (part.GetType (), nt, part.Method) : part;
                    res = Delegate.Combine (res, moved);
                }
                return res;
            }
            var type = v.GetType ();
            if (v is Array a) {
                var et = type.GetElementType ();
                if (et.IsValueType || et == typeof (string)) { return a.Clone (); }
                var copy = Array.CreateInstance (et, a.Length);
                map[v] = copy;
                for (var i = 0; i < a.Length; i++) { copy.SetValue (Convert (a.GetValue (i), map), i); }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition () == typeof (List<>)) {
                var list = (IList) Activator.CreateInstance (type);
                map[v] = list;
                foreach (var item in (IList) v) { list.Add (Convert (item, map)); }
                return list;
            }
            // Core-library objects such as a Dictionary are kept by reference, so the clone shares
            // them; Unity does not serialize dictionaries, so its clone keeps the field's initial
            // value.
            if (type.Assembly == typeof (object).Assembly) { return v; }
            // Plain objects are copied even without [Serializable], and shared references stay
            // shared through map. Unity copies only [Serializable] classes, and without
            // [SerializeReference] it gives each field its own copy.
            var obj = RuntimeHelpers.GetUninitializedObject (type);
            map[v] = obj;
            for (var t = type; t != null; t = t.BaseType) {
                foreach (var f in t.GetFields (Fields)) { f.SetValue (obj, Convert (f.GetValue (v), map)); }
            }
            return obj;
        }
    }
}
