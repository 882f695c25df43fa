/*
 * Drives the opposing ship in a battle. Init wires in the hull, cannon and spawn position, and
 * after that Update keeps the cannon aimed at a fixed point and fires it on a randomized timer.
 * The _inited and IsDead flags gate that loop. Die and SailAway both clear _inited to stop firing;
 * SailAway marks the ship dead at once, while Die does so only after its explosion sequence ends.
 * Other code reaches the ship through the singleton to damage the hull, pick points on the ship
 * and change the cannon's damage.
 */
using LeopotamGroup.Common;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    internal sealed class EnemyManager : UnitySingleton<EnemyManager>
    {
        private Transform _root;
        private ShipHull _hull;
        private BoxCollider _collider;
        private bool _inited;
        private float _nextShootTime;
        /// <summary>
        /// Fixed point the enemy always aims and fires at.
        /// </summary>
        private readonly Vector3 _target = new Vector3 (0, 0, -3);

        public bool IsDead { get; private set; }
        public ShipCannon Cannon { get; private set; }

        public void Init (Transform root, ShipHull hull, ShipCannon cannon, Vector3 pos)
        {
            // Adds a banking component with set strength and speed, so the hull rocks from the
            // moment the ship is set up.
            var banking = hull.gameObject.AddComponent<ShipBanking> ();
            banking.BankPower = new Vector2 (3, 4);
            banking.Speed = 0.5f;
            _root = root;
            _hull = hull;
            Cannon = cannon;
            _root.localPosition = pos;
            _collider = _root.GetComponentInChildren<BoxCollider> ();
            CalculateNextAutoFireTime ();
            // Brings the first shot forward: it comes 0.8 of a cooldown sooner than the usual
            // cooldown plus 1 second plus random delay, so with a cooldown of 2 it is 1.6 seconds
            // earlier.
            _nextShootTime -= Cannon.Cooldown * 0.8f;
            IsDead = false;
            _inited = true;
        }

        public Vector3 GetRandomPointInShip ()
        {
            if (_collider == null)
            {
                return Vector3.zero;
            }
            var bounds = _collider.bounds;
            // Shrinks the box to 80% around its center so that picked points stay away from the
            // edges; the height is fixed at 1.5.
            bounds.extents *= 0.8f;
            return new Vector3 (Mathf.Lerp (bounds.min.x, bounds.max.x, Rng.GetFloatStatic (true)), 1.5f, Mathf.Lerp (bounds.min.z, bounds.max.z, Rng.GetFloatStatic (true)));
        }

        public void Die ()
        {
            // IsDead stays false through the sinking sequence, which is five explosions 0.4 s
            // apart followed by 2 s more. Callers that wait on IsDead therefore see the ship dead
            // only after it has sunk.
            _inited = false;
            StartCoroutine (OnDie ());
        }

        public void SailAway ()
        {
            _inited = false;
            IsDead = true;
            _root.GetComponentInParent<ShipMovement> ().SailAway ();
        }

        public void SetDamage (float damage)
        {
            _hull.SetDamage (damage);
        }

        private System.Collections.IEnumerator OnDie ()
        {
            var waiter = new WaitForSeconds (0.4f);
            _root.GetComponentInParent<ShipMovement> ().Die ();
            for (var i = 0; i < 5; i++)
            {
                var exp = UnitySingleton<ShipManager>.Instance.Explosions.Get ();
                exp.CachedTransform.localPosition = GetRandomPointInShip ();
                exp.Activate (true);
                yield return waiter;
            }
            if (UnitySingleton<ShipManager>.Instance.SinkingFX != null)
            {
                LeopotamGroup.FX.SoundManager.Instance.PlayFX (UnitySingleton<ShipManager>.Instance.SinkingFX, LeopotamGroup.FX.SoundFXChannel.Third);
            }
            yield return new WaitForSeconds (2.0f);
            IsDead = true;
        }

        public void Fire ()
        {
            Cannon.FireTo (_target, true);
        }

        public static bool IsTargetHit (int level)
        {
            // The threshold grows with level and is truncated: level 10 gives 42 + 3 = 45, and
            // level 5 gives 43.5, truncated to 43.
            return Rng.GetInt32Static (100) <= (int)(42 + level * 0.3f);
        }

        private void CalculateNextAutoFireTime ()
        {
            _nextShootTime = Time.time + Cannon.Cooldown + 1.0f + Rng.GetFloatStatic (true) * 6.0f;
        }

        private void Update ()
        {
            if (!_inited || IsDead)
            {
                return;
            }
            Cannon.AimTo (_target);
            if (Time.time >= _nextShootTime)
            {
                Fire ();
                CalculateNextAutoFireTime ();
            }
        }
    }
}
