// Stand-in for LeopotamGroup's PoolContainer and PoolObject (LeopotamGroup.Pooling), written for this project.
using System.Collections.Generic;
using UnityEngine;

namespace LeopotamGroup.Pooling {
    /// <summary>Makes instances of Prefab and reuses recycled ones.</summary>
    public sealed class PoolContainer : MonoBehaviour {
        /// <summary>What the pool makes.</summary>
        public GameObject Prefab;

        readonly Stack<PoolObject> _free = new Stack<PoolObject> ();

        /// <summary>A recycled instance, else a new one under this container; returned inactive.</summary>
        public PoolObject Get () {
            if (_free.Count > 0) {
                return _free.Pop ();
            }
            var go = Instantiate (Prefab);
            go.SetActive (false);
            go.transform.SetParent (transform, false);
            var item = go.GetComponent<PoolObject> ();
            if (item == null) {
                item = go.AddComponent<PoolObject> ();
            }
            item.Pool = this;
            return item;
        }

        internal void Put (PoolObject item) {
            if (!_free.Contains (item)) {
                _free.Push (item);
            }
        }
    }

    /// <summary>An instance made by a PoolContainer.</summary>
    public sealed class PoolObject : MonoBehaviour {
        /// <summary>The container that made it.</summary>
        public PoolContainer Pool { get; internal set; }

        /// <summary>Its transform.</summary>
        public Transform CachedTransform {
            get { return transform; }
        }

        /// <summary>Shows or hides it.</summary>
        public void Activate (bool state = true) {
            gameObject.SetActive (state);
        }

        /// <summary>Hides it and gives it back to its pool.</summary>
        public void Recycle () {
            gameObject.SetActive (false);
            if (Pool != null) {
                Pool.Put (this);
            }
        }
    }
}
