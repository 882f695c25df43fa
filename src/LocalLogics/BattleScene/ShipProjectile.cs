using Client.Common;
using Rng = LeopotamGroup.Common.Rng;

using UnityEngine;

using LeopotamGroup.Pooling;

using LeopotamGroup.Common;

namespace Client.LocalLogics.BattleScene
{
    /// <summary>
    /// Standard shell bullet.
    /// </summary>
    public class ShipProjectile : MonoBehaviour
    {
        /// <summary>
        /// Flying height by Y.
        /// </summary>
        const float FlyHeight = 4;
        /// <summary>
        /// Shell flying time.
        /// </summary>
        const float DefaultFlyTime = 2;
        /// <summary>
        /// Explosion radius.
        /// </summary>
        const float ExplosionRadius = 0.5f;

        /// <summary>
        /// Cache of transform.
        /// </summary>
        Transform _cachedTransform;

        /// <summary>
        /// Start position.
        /// </summary>
        Vector3 _start;
        /// <summary>
        /// End position.
        /// </summary>
        Vector3 _target;

        /// <summary>
        /// Current flying time.
        /// </summary>
        float _currFlyTime;
        /// <summary>
        /// Max flying time.
        /// </summary>
        float _maxFlyTime;

        /// <summary>
        /// Shot damage.
        /// </summary>
        int _damage;

        /// <summary>
        /// If true then ball was shotted by bot.
        /// </summary>
        bool _isBot;

        /// <summary>
        /// Launch must run before the first Update, since it sets the cached transform and the fly
        /// time.
        /// </summary>
        void Update()
        {
            // Progress is normalized, so a flyTime of 2 reaches 1 after two seconds. A flyTime of
            // zero gives infinity and impacts on the first frame.
            _currFlyTime += Time.deltaTime / _maxFlyTime;
            // The point is taken after time advances, so the impact frame lands on the target.
            Vector3 pos = GetProjectilePathPoint(_currFlyTime, _start, _target);
            _cachedTransform.position = pos;
            // A shot also ends early if the arc reaches y = 0 or below, which can happen when the
            // target lies below the start.
            if (_currFlyTime >= 1 || pos.y <= 0) { OnImpact(); }
        }

        /// <summary>
        /// Launch bullet.
        /// </summary>
        public void Launch(int damage, Vector3 start, Vector3 target, bool isBot, float flyTime = DefaultFlyTime)
        {
            _damage = damage;
            _start = start;
            _target = target;
            _isBot = isBot;
            // The transform is cached here because pooled objects may be launched before Start or
            // Awake has run.
            if (_cachedTransform == null) { _cachedTransform = transform; }
            _cachedTransform.position = _start;
            _currFlyTime = 0;
            _maxFlyTime = flyTime;
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Calculate path point.
        /// </summary>
        public static Vector3 GetProjectilePathPoint(float factor, Vector3 start, Vector3 target)
        {
            // Height is sin over 0 to 180 degrees times FlyHeight. The peak is 4 units above the
            // straight line at factor 0.5, and the offset is zero at both ends.
            factor = Mathf.Clamp01(factor);
            return
                Vector3.Lerp(start, target, factor)
                + Vector3.up * Mathf.Sin(Mathf.Lerp(0, 180, factor) * Mathf.Deg2Rad) * FlyHeight;
        }

        /// <summary>
        /// Invoked by shot end.
        /// </summary>
        private void OnImpact()
        {
            // If bot trigger shoot. Player damaged.
            if (_isBot)
            {
                // bot accuracy from level
                // player evade from speed
                // then damage player
                if (EnemyManager.IsTargetHit(UnitySingleton<PlayerManager>.Instance.Session.EnemyLevel)
                    && !ShipManager.Instance.IsPlayerEvaded())
                {
                    // Bot shots roll hit chance from the enemy level and then the player's evade
                    // chance. Position does not matter.
                    PoolObject explosionFX = ShipManager.Instance.Explosions.Get();
                    explosionFX.CachedTransform.position = _cachedTransform.position;
                    explosionFX.Activate();
                    ShipManager.Instance.RaiseOnPlayerShipDamagedEvent(_damage);
                }
                else
                {
                    PoolObject splash = ShipManager.Instance.WaterSplashes.Get();
                    splash.CachedTransform.position = _cachedTransform.position;
                    splash.Activate();
                }
            }
            // If player trigger shoot. Enemy damaged.
            else
            {
                // Player shots must physically land within 0.5 units of a ShipMask collider, and
                // then survive the enemy's evade roll.
                if (Physics.CheckSphere(_cachedTransform.position, ExplosionRadius, Layers.ShipMask)
                    && !ShipManager.Instance.IsEnemyEvaded())
                {
                    PoolObject explosionFX = ShipManager.Instance.Explosions.Get();
                    explosionFX.CachedTransform.position = _cachedTransform.position;
                    explosionFX.Activate();
                    ShipManager.Instance.RaiseOnEnemyShipDamagedEvent(_damage);
                }
                else
                {
                    PoolObject splash = ShipManager.Instance.WaterSplashes.Get();
                    splash.CachedTransform.position = _cachedTransform.position;
                    splash.Activate();
                }
            }

            // Recycle projectile.
            GetComponent<PoolObject>().Recycle();
        }
    }
}
