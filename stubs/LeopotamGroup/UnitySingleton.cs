// Stand-in for LeopotamGroup's UnitySingleton (LeopotamGroup.Common), written for this project.
using UnityEngine;

namespace LeopotamGroup.Common {
    /// <summary>One component of type T per game: found in the scene or made on first use.</summary>
    public abstract class UnitySingleton<T> : MonoBehaviour where T : MonoBehaviour {
        static T _instance;

        /// <summary>The live instance: the known one, else the scene's T, else a new GameObject with a T.</summary>
        public static T Instance {
            get {
                if (_instance == null) {
                    _instance = FindObjectOfType<T> ();
                    if (_instance == null) {
                        _instance = new GameObject (typeof (T).Name).AddComponent<T> ();
                    }
                }
                return _instance;
            }
        }

        /// <summary>True while an instance is alive.</summary>
        public static bool IsInstanceCreated () {
            return _instance != null;
        }

        /// <summary>Makes sure the singleton exists: calling it through Instance creates it.</summary>
        public void Validate () { }

        /// <summary>Runs once, when the instance wakes.</summary>
        protected virtual void OnConstruct () { }

        /// <summary>Runs when the instance is destroyed.</summary>
        protected virtual void OnDestruct () { }

        void Awake () {
            if (_instance == null || ReferenceEquals (_instance, this)) {
                _instance = this as T;
                OnConstruct ();
            }
        }

        void OnDestroy () {
            if (ReferenceEquals (_instance, this)) {
                OnDestruct ();
                _instance = null;
            }
        }
    }
}
