// Stand-in for Unity's Transform (engine), written for this project.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>Position, rotation and scale in a parent/child hierarchy.</summary>
    public sealed class Transform : Component, IEnumerable {
        internal Transform _parent;
        internal readonly List<Transform> children = new List<Transform> ();

        internal Transform () { }

        /// <summary>Position relative to the parent.</summary>
        public Vector3 localPosition { get; set; }

        /// <summary>Rotation relative to the parent.</summary>
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>Scale relative to the parent.</summary>
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>The parent (setting it keeps the world pose).</summary>
        public Transform parent { get { return _parent; } set { SetParent (value, true); } }

        /// <summary>Number of children.</summary>
        public int childCount => children.Count;

        /// <summary>Child by index.</summary>
        public Transform GetChild (int index) => children[index];

        /// <summary>Enumerates the children.</summary>
        public IEnumerator GetEnumerator () => children.ToArray ().GetEnumerator ();

        /// <summary>Sets the parent keeping the world pose.</summary>
        public void SetParent (Transform p) => SetParent (p, true);

        /// <summary>Sets the parent; with worldPositionStays the world pose is kept, else the local values.</summary>
        public void SetParent (Transform p, bool worldPositionStays) {
            if (ReferenceEquals (p, _parent)) { return; }
            var before = go.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            var rot = rotation;
            _parent?.children.Remove (this);
            _parent = p;
            p?.children.Add (this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3 (scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
            if (before != go.activeInHierarchy) { EngineLoop.Notify (go, !before); }
        }

        /// <summary>World position.</summary>
        public Vector3 position {
            get { return _parent == null ? localPosition : _parent.TransformPoint (localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint (value); }
        }

        /// <summary>World rotation.</summary>
        public Quaternion rotation {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse (_parent.rotation) * value; }
        }

        /// <summary>World scale (product of the scales up the hierarchy).</summary>
        public Vector3 lossyScale {
            get {
                var s = localScale;
                return _parent == null ? s : Vector3.Scale (_parent.lossyScale, s);
            }
        }

        /// <summary>World forward (blue axis); setting it turns the object.</summary>
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation (value); } }

        /// <summary>World up (green axis).</summary>
        public Vector3 up => rotation * Vector3.up;

        /// <summary>Local point to world.</summary>
        public Vector3 TransformPoint (Vector3 p) {
            var v = localPosition + localRotation * Vector3.Scale (localScale, p);
            return _parent == null ? v : _parent.TransformPoint (v);
        }

        /// <summary>World point to local.</summary>
        public Vector3 InverseTransformPoint (Vector3 p) {
            var v = Quaternion.Inverse (localRotation) * ((_parent == null ? p : _parent.InverseTransformPoint (p)) - localPosition);
            var s = localScale;
            return new Vector3 (v.x / s.x, v.y / s.y, v.z / s.z);
        }

        /// <summary>Turns forward toward a world point with world up.</summary>
        public void LookAt (Vector3 worldPosition) => LookAt (worldPosition, Vector3.up);

        /// <summary>Turns forward toward a world point.</summary>
        public void LookAt (Vector3 worldPosition, Vector3 worldUp) {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) { rotation = Quaternion.LookRotation (dir, worldUp); }
        }

        /// <summary>Rotates by Euler angles in local (default) or world space.</summary>
        public void Rotate (Vector3 eulers, Space relativeTo = Space.Self) {
            var q = Quaternion.Euler (eulers);
            if (relativeTo == Space.Self) { localRotation = localRotation * q; } else { rotation = q * rotation; }
        }

        /// <summary>Rotates by Euler angles.</summary>
        public void Rotate (float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) {
            Rotate (new Vector3 (xAngle, yAngle, zAngle), relativeTo);
        }
    }
}
