// Stand-in for Unity's Object base class and its attributes (engine), written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Base of everything the engine owns; a destroyed object compares equal to null.</summary>
    public class Object {
        internal string objName;
        internal bool destroyed;

        /// <summary>Name of the object (a component shares its GameObject's name).</summary>
        public string name {
            get { return this is Component c && c.gameObject != null ? c.gameObject.objName : objName; }
            set { if (this is Component c && c.gameObject != null) { c.gameObject.objName = value; } else { objName = value; } }
        }

        /// <summary>True while the object exists.</summary>
        public static implicit operator bool (Object o) => !(o is null) && !o.destroyed;

        /// <summary>Destroyed objects equal null.</summary>
        public static bool operator == (Object a, Object b) {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals (a, b);
        }

        /// <summary>Negation of ==.</summary>
        public static bool operator != (Object a, Object b) => !(a == b);

        /// <summary>Reference equality.</summary>
        public override bool Equals (object o) => ReferenceEquals (this, o);

        /// <summary>Reference hash.</summary>
        public override int GetHashCode () => base.GetHashCode ();

        /// <summary>The name.</summary>
        public override string ToString () => name;

        /// <summary>Destroys a GameObject (with its children) or a component at the end of the frame.</summary>
        public static void Destroy (Object obj) => EngineLoop.QueueDestroy (obj);

        /// <summary>Keeps the object's root across scene loads.</summary>
        public static void DontDestroyOnLoad (Object target) {
            var t = (target as GameObject ?? ((Component) target).gameObject).transform;
            while (t._parent != null) { t = t._parent; }
            t.go.kept = true;
        }

        /// <summary>Clones a GameObject or component with its whole hierarchy.</summary>
        public static Object Instantiate (Object original) => Cloner.Clone (original);

        /// <summary>Clones and returns the clone's counterpart of original.</summary>
        public static T Instantiate<T> (T original) where T : Object { return (T) Cloner.Clone (original); }

        /// <summary>First T on an active scene object, or null.</summary>
        public static T FindObjectOfType<T> () where T : Object {
            var all = FindObjectsOfType<T> ();
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Every T on active scene objects.</summary>
        public static T[] FindObjectsOfType<T> () where T : Object {
            var list = new List<T> ();
            foreach (var go in EngineLoop.objects.ToArray ()) {
                if (!go.activeInHierarchy) { continue; }
                if (go is T g) { list.Add (g); }
                foreach (var c in go.comps) { if (c is T t) { list.Add (t); } }
            }
            return list.ToArray ();
        }
    }

    /// <summary>Marks a private field as serialized (copied by Instantiate).</summary>
    [AttributeUsage (AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    /// <summary>Components added together with this one.</summary>
    [AttributeUsage (AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute {
        internal readonly Type type;

        /// <summary>Requires a component of the given type.</summary>
        public RequireComponent (Type requiredComponent) => type = requiredComponent;
    }

    /// <summary>Engine error.</summary>
    public class UnityException : Exception {
        /// <summary>Without a message.</summary>
        public UnityException () { }
    }

    /// <summary>Coordinate space for Transform.Rotate.</summary>
    public enum Space { World, Self }

    /// <summary>Whether SendMessage requires a receiver.</summary>
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
