/*
 * Flies an object along the child transforms of WaypointsRoot in index order, starting at the
 * waypoint nearest its spawn point and looping back to the first after the last. Each frame it
 * turns smoothly toward the current waypoint, moves forward at Speed, and feeds the animator's
 * "Turn" parameter with how closely it faces the target. Without waypoints the object destroys
 * itself.
 */
using UnityEngine;

namespace Client.LocalLogics.PlayerProfileScene
{
    public sealed class AlbatrosFlight : MonoBehaviour
    {
        public Transform WaypointsRoot;

        public float Speed = 2.0f;

        /// <summary>
        /// Parameter hash computed once instead of hashing the name every frame.
        /// </summary>
        readonly int AnimTurn = Animator.StringToHash("Turn");

        int _wpID;

        Vector3 _currTarget;

        Transform _cachedTransform;

        Animator _animator;

        Transform[] _waypoints;

        void Start()
        {
            // Nothing to fly between, so the object is removed rather than left idle.
            if (WaypointsRoot == null || WaypointsRoot.childCount == 0)
            {
                Destroy(gameObject);

                return;
            }

            _cachedTransform = transform;
            _animator = GetComponentInChildren<Animator>();

            _waypoints = new Transform[WaypointsRoot.childCount];
            // Picks the nearest waypoint by squared distance, which avoids square roots.
            int minIndex = 0;
            float minDist = float.MaxValue;
            Vector3 cachedPosition = _cachedTransform.position;
            for (int i = 0; i < _waypoints.Length; i ++)
            {
                _waypoints[i] = WaypointsRoot.GetChild(i);
                float currDist = (cachedPosition - _waypoints[i].position).sqrMagnitude;
                if (currDist < minDist)
                {
                    minDist = currDist;
                    minIndex = i;
                }
            }

            _wpID = minIndex;
            _currTarget = _waypoints[_wpID].position;
        }

        void LateUpdate()
        {
            float dist = (_currTarget - _cachedTransform.position).sqrMagnitude;

            // Compares a squared distance with Speed * 0.6. With Speed 2, the target switches
            // within about 1.1 units, since the square root of 1.2 is about 1.1.
            if (dist < Speed * 0.6f)
            {
                // Wraps from the last waypoint back to index 0.
                _wpID = (_wpID + 1) % _waypoints.Length;
                _currTarget = _waypoints[_wpID].position;
            }

            Vector3 dir = (_currTarget - _cachedTransform.position).normalized;

            if (_animator != null)
            {
                // The dot product is 1 when facing the target, 0 when it is to the side, and -1
                // when behind.
                _animator.SetFloat(AnimTurn, Vector3.Dot(_cachedTransform.forward, dir));
            }

            // Lerping by deltaTime turns only part of the way each frame. Movement is along the
            // current forward axis rather than straight at the target, so the path curves.
            _cachedTransform.rotation = Quaternion.Lerp(_cachedTransform.rotation, Quaternion.LookRotation(dir, Vector3.up), Time.deltaTime);
            _cachedTransform.position += _cachedTransform.forward * Speed * Time.deltaTime;
        }
    }
}
