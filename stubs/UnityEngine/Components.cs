// Stand-in for Unity's built-in components (renderers, colliders, physics, camera, animator), events and scenes (engine), written for this project.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Base of renderers.</summary>
    public class Renderer : Component {
        [SerializeField] Material _material;
        [NonSerialized] bool _instanced;

        /// <summary>The material shared with other renderers.</summary>
        public Material sharedMaterial { get { return _material; } set { _material = value; _instanced = false; } }

        /// <summary>This renderer's own material (copied from the shared one on first use).</summary>
        public Material material {
            get {
                if (!_instanced) {
                    _material = _material != null ? new Material (_material) : new Material ();
                    _instanced = true;
                }
                return _material;
            }
            set { _material = value; _instanced = value != null; }
        }
    }

    /// <summary>Mesh renderer (holder).</summary>
    public class MeshRenderer : Renderer { }

    /// <summary>Particle system (holder).</summary>
    public class ParticleSystem : Component { }

    /// <summary>Base of colliders.</summary>
    public class Collider : Component {
        /// <summary>Whether the collider takes part in physics queries.</summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>Box collider.</summary>
    public class BoxCollider : Collider {
        /// <summary>Box center in local space.</summary>
        public Vector3 center { get; set; }

        /// <summary>Box size in local space.</summary>
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>World axis-aligned bounds of the box.</summary>
        public Bounds bounds {
            get {
                Vector3 lo = new Vector3 (float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
                for (var i = 0; i < 8; i++) {
                    var corner = center + Vector3.Scale (size * 0.5f, new Vector3 ((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    var p = transform.TransformPoint (corner);
                    lo = new Vector3 (Math.Min (lo.x, p.x), Math.Min (lo.y, p.y), Math.Min (lo.z, p.z));
                    hi = new Vector3 (Math.Max (hi.x, p.x), Math.Max (hi.y, p.y), Math.Max (hi.z, p.z));
                }
                return new Bounds ((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    /// <summary>Physics queries.</summary>
    public static class Physics {
        /// <summary>True if a sphere touches the bounds of an active, enabled BoxCollider on a masked layer.</summary>
        public static bool CheckSphere (Vector3 position, float radius, int layerMask) {
            foreach (var go in EngineLoop.objects) {
                if ((layerMask >> go.layer & 1) == 0 || !go.activeInHierarchy) { continue; }
                foreach (var c in go.comps) {
                    if (c is BoxCollider box && box.enabled) {
                        Bounds b = box.bounds;
                        Vector3 lo = b.min, hi = b.max;
                        var closest = new Vector3 (Mathf.Clamp (position.x, lo.x, hi.x), Mathf.Clamp (position.y, lo.y, hi.y), Mathf.Clamp (position.z, lo.z, hi.z));
                        if ((closest - position).sqrMagnitude <= radius * radius) { return true; }
                    }
                }
            }
            return false;
        }
    }

    /// <summary>Bit mask of layers.</summary>
    public struct LayerMask {
        int _mask;

        /// <summary>To the int mask.</summary>
        public static implicit operator int (LayerMask m) => m._mask;

        /// <summary>From an int mask.</summary>
        public static implicit operator LayerMask (int m) { return new LayerMask { _mask = m }; }

        /// <summary>Layer index by name ("Default" 0, "UI" 5, "Ship" 8), else -1.</summary>
        public static int NameToLayer (string layerName) {
            switch (layerName) {
                case "Default": return 0;
                case "UI": return 5;
                case "Ship": return 8;
                default: return -1;
            }
        }
    }

    /// <summary>Camera; maps points between the world and its viewport.</summary>
    public class Camera : Behaviour {
        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main {
            get {
                foreach (var c in FindObjectsOfType<Camera> ()) {
                    if (c.enabled && c.go.tag == "MainCamera") { return c; }
                }
                return null;
            }
        }

        /// <summary>World point to viewport (0..1 across the view, z = depth).</summary>
        public Vector3 WorldToViewportPoint (Vector3 position) {
            var p = transform.InverseTransformPoint (position);
            var aspect = (float) Screen.width / Screen.height;
            return new Vector3 (p.x / (2f * aspect) + 0.5f, p.y / 2f + 0.5f, p.z);
        }

        /// <summary>Viewport point to world (inverse of WorldToViewportPoint).</summary>
        public Vector3 ViewportToWorldPoint (Vector3 position) {
            var aspect = (float) Screen.width / Screen.height;
            return transform.TransformPoint (new Vector3 ((position.x - 0.5f) * 2f * aspect, (position.y - 0.5f) * 2f, position.z));
        }
    }

    /// <summary>Animator playing one state of Length seconds from when it was enabled.</summary>
    public class Animator : Behaviour {
        readonly Dictionary<int, float> _floats = new Dictionary<int, float> ();
        float _enabledAt;

        /// <summary>Stand-in setting: length of the state in seconds.</summary>
        public float Length = 1f;

        internal override void OnStateChanged (bool state) { if (state) { _enabledAt = Time.time; } }

        /// <summary>State of a layer; normalizedTime counts plays since enabling.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo (int layerIndex) {
            return new AnimatorStateInfo { normalizedTime = (Time.time - _enabledAt) / Length };
        }

        /// <summary>Sets a float parameter.</summary>
        public void SetFloat (int id, float value) => _floats[id] = value;

        /// <summary>Parameter id of a name.</summary>
        public static int StringToHash (string name) {
            var h = 0;
            foreach (var ch in name) { h = h * 31 + ch; }
            return h;
        }
    }

    /// <summary>Animator state.</summary>
    public struct AnimatorStateInfo {
        /// <summary>Played fraction (1 = one full play).</summary>
        public float normalizedTime;
    }
}

namespace UnityEngine.Events {
    /// <summary>Listener of a UnityEvent.</summary>
    public delegate void UnityAction ();

    /// <summary>List of listeners invoked together.</summary>
    public class UnityEvent {
        readonly List<UnityAction> _calls = new List<UnityAction> ();

        /// <summary>Adds a listener.</summary>
        public void AddListener (UnityAction call) => _calls.Add (call);

        /// <summary>Removes a listener.</summary>
        public void RemoveListener (UnityAction call) => _calls.Remove (call);

        /// <summary>Calls every listener.</summary>
        public void Invoke () { foreach (var c in _calls.ToArray ()) { c (); } }
    }
}

namespace UnityEngine.SceneManagement {
    /// <summary>A loaded scene.</summary>
    public struct Scene {
        /// <summary>Scene name.</summary>
        public string name { get; internal set; }
    }

    /// <summary>Loads scenes the host registered (EngineLoop.RegisterScene).</summary>
    public static class SceneManager {
        /// <summary>Loads the scene at the end of the frame.</summary>
        public static void LoadScene (string sceneName) => EngineLoop.pendingScene = sceneName;

        /// <summary>The current scene.</summary>
        public static Scene GetActiveScene () { return new Scene { name = EngineLoop.sceneName }; }
    }
}
