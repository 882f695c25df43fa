using System.Collections;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    public sealed class ShipMovement : MonoBehaviour
    {
        /// <summary>
        /// Angle of ship turning on die.
        /// </summary>
        const float SinkAngle = 45;
        /// <summary>
        /// Deaphness of ship dieing.
        /// </summary>
        const float SinkDepth = 12;
        /// <summary>
        /// Time of sinking.
        /// </summary>
        const float SinkTime = 12;

        /// <summary>
        /// Current transform.
        /// </summary>
        Transform _cachedTransform;
        /// <summary>
        /// Current target for navigation.
        /// </summary>
        Vector3 _target;
        /// <summary>
        /// Current navigating direction.
        /// </summary>
        Vector3 _dir;
        /// <summary>
        /// Is start destination was requested earlier or not.
        /// </summary>
        bool _isInited;

        /// <summary>
        /// Base forward speed.
        /// </summary>
        public float BaseSpeed = 1;
        /// <summary>
        /// Base speed * multuply to current speed factor.
        /// </summary>
        public float SpeedFactor = 1;

        /// <summary>
        /// The cached transform must be set before the first waypoint is requested, because
        /// RequestNextWaypoint reads its local position.
        /// </summary>
        void Start()
        {
            _cachedTransform = transform;
            RequestNextWaypoint();
            _isInited = true;
        }

        /// <summary>
        /// Request new destnation point from manager and set view direction.
        /// </summary>
        void RequestNextWaypoint()
        {
            // Waypoints come from the manager's area in the same space as localPosition. A
            // negative vector means fully random X and Z.
            _target = ShipManager.Instance.GetRandomPointInArea(-Vector2.one);
            _dir = (_target - _cachedTransform.localPosition).normalized;
        }

        void Update()
        {
            Vector3 pos = _cachedTransform.localPosition;
            // The ship moves every frame, even after dying or sailing away. SpeedFactor scales
            // BaseSpeed, so 1.5 means 50% faster.
            pos += _dir * BaseSpeed * SpeedFactor * Time.deltaTime;
            _cachedTransform.localPosition = pos;
            if (_isInited)
            {
                // Arrival is within about 0.71 units (square root of 0.5). If a frame's step is
                // longer than that, the ship can overshoot and keep going.
                if ((_target - pos).sqrMagnitude < 0.5f)
                {
                    RequestNextWaypoint();
                }
            }
        }

        /// <summary>
        /// Play die sequence.
        /// </summary>
        public void Die()
        {
            // The target is 1000 units away in the negative X direction, with arrival checks off,
            // so the ship drifts one way while it sinks.
            _target = _cachedTransform.localPosition - Vector3.right * 1000;
            _dir = (_target - _cachedTransform.localPosition).normalized;
            SpeedFactor = 1;
            _isInited = false;
            StartCoroutine(OnDie());
        }

        /// <summary>
        /// Sail away.
        /// </summary>
        public void SailAway()
        {
            // The target is 1000 units in the positive X direction, with arrival checks off, so
            // the ship never picks a new waypoint again.
            _target = _cachedTransform.localPosition + Vector3.right * 1000;
            _dir = (_target - _cachedTransform.localPosition).normalized;
            SpeedFactor = 1.5f;
            _isInited = false;
        }

        /// <summary>
        /// Change speed factor.
        /// </summary>
        public void SetSpeedFactor(float factor)
        {
            SpeedFactor = factor;
        }

        /// <summary>
        /// Shut down all partciles and banking, then tilt and sink ship.
        /// </summary>
        IEnumerator OnDie()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>())
            {
                // Particle objects are deactivated, not stopped, so their effects vanish at once.
                ps.gameObject.SetActive(false);
            }
            // This throws if no ShipBanking exists among the children. Banking is turned off so it
            // does not fight the tilt below.
            GetComponentInChildren<ShipBanking>().enabled = false;
            yield return new WaitForSeconds(1);
            float t = 0;
            Quaternion start = _cachedTransform.localRotation;
            Vector3 eulers = start.eulerAngles;
            // Only X is tilted to SinkAngle. Heading and roll are kept.
            Quaternion end = Quaternion.Euler(SinkAngle, eulers.y, eulers.z);
            while (t < 1)
            {
                _cachedTransform.localRotation = Quaternion.Slerp(start, end, t);
                Vector3 pos = _cachedTransform.localPosition;
                // Y eases from 0 down to -SinkDepth, whatever the starting height. Over SinkTime =
                // 12 s, halfway through gives y = -6.
                pos.y = Mathf.SmoothStep(0, -SinkDepth, t);
                _cachedTransform.localPosition = pos;
                yield return null;
                // The step comes after the yield, so the last frame drawn has t just below 1. The
                // ship stops short of the exact end pose.
                t += Time.deltaTime / SinkTime;
            }
        }
    }
}
