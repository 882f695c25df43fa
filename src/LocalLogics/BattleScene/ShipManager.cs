using System;

using Client.Common;

using UnityEngine;

using Rng = LeopotamGroup.Common.Rng;

using LeopotamGroup.Common;

using LeopotamGroup.FX;

using LeopotamGroup.Pooling;

namespace Client.LocalLogics.BattleScene
{
    /// <summary>
    /// Manager ships as storaged base, ships owns shot pool.
    /// </summary>
    sealed class ShipManager : UnitySingleton<ShipManager>
    {
        /// <summary>
        /// Ship prefab resource path.
        /// </summary>
        const string ShipsPath = "Hulls/{0:D3}";
        /// <summary>
        /// Cannon prefab resource path.
        /// </summary>
        const string CannonsPath = "Cannons/{0:D3}";

        /// <summary>
        /// Don't destroy it because use it constantly.
        /// </summary>
        public Transform PlayerSpawnPoint;
        /// <summary>
        /// Don't destroy it because use it constantly.
        /// </summary>
        public Transform EnemySpawnPoint;
        /// <summary>
        /// Don't destroy it because use it constantly.
        /// </summary>
        public GameObject EnemyGhostEffectMount;
        /// <summary>
        /// Effect played on every shoot.
        /// </summary>
        public PoolContainer CannonShootFXes;
        /// <summary>
        /// Simple projectile.
        /// </summary>
        public PoolContainer StandardProjectiles;
        /// <summary>
        /// Effect played on inaccurate shoot.
        /// </summary>
        public PoolContainer WaterSplashes;
        /// <summary>
        /// Effect played on accurate shoot.
        /// </summary>
        public PoolContainer Explosions;
        /// <summary>
        /// Sound played when player lose.
        /// </summary>
        public AudioClip SinkingFX;

        /// <summary>
        /// Current player max health.
        /// </summary>
        public int PlayerMaxHealth { get; private set; }
        /// <summary>
        /// Current player health.
        /// </summary>
        public int PlayerHealth { get; private set; }
        /// <summary>
        /// Current enemy max health.
        /// </summary>
        public int EnemyMaxHealth { get; private set; }
        /// <summary>
        /// Current enemy health.
        /// </summary>
        public int EnemyHealth { get; private set; }
        /// <summary>
        /// Current player evade chance.
        /// </summary>
        public int PlayerEvadeChance { get; private set; }
        /// <summary>
        /// Current enmey evade chance.
        /// </summary>
        public int EnemyEvadeChance { get; private set; }

        /// <summary>
        /// True if player is damaged. False if enemy damaged.
        /// </summary>
        public event Action<bool, int> OnShipDamaged = delegate { };

        /// <summary>
        /// Battle area, from this bounds will take random points for ship navigation.
        /// </summary>
        public Bounds Bounds = new Bounds(Vector3.zero, new Vector3(10, 10, 10));

        /// <summary>
        /// Return random point in battle area. Bounds by y will be ignored.
        /// </summary>
        /// <param name="normalizedPos">If set (-1,-1) it will return absolute random point. If set any other patterns it will be one bound alaways.
        /// For example (-1, 0.5f) will return random point with fixed center Z bound.</param>
        public Vector3 GetRandomPointInArea(Vector2 normalizedPos)
        {
            // Each axis with a negative component takes a fresh random factor, any other value is
            // used as the fixed lerp factor. For example (-1, 0.5) keeps Z at the middle of the
            // bounds. Y is always zero, so Bounds must reach y = 0 for CanMoveTo to accept these
            // points.
            return new Vector3(
                Mathf.Lerp(Bounds.min.x, Bounds.max.x, normalizedPos.x < 0 ? Rng.GetFloatStatic() : normalizedPos.x),
                0,
                Mathf.Lerp(Bounds.min.z, Bounds.max.z, normalizedPos.y < 0 ? Rng.GetFloatStatic() : normalizedPos.y));
        }

        /// <summary>
        /// Load and spawn ship hull prefab with passed ID.
        /// </summary>
        public static ShipHull SpawnShipHull(int hullID, Transform root)
        {
            // The {0:D3} format pads the ID to three digits, so ID 7 loads "Hulls/007". An ID of
            // 1000 or more keeps all its digits.
            string shipPath = string.Format(ShipsPath, hullID);
            var prefab = Resources.Load<ShipHull>(shipPath);
            // A missing prefab returns null. InitEnemy calls SetSail on the result without a
            // check, so a bad hull ID fails there.
            if (prefab == null) { return null; }
            var clone = Instantiate<ShipHull>(prefab);
            if (clone != null)
            {
                if (root != null)
                {
                    // Passing false keeps local values, so the clone fits the mount point rather
                    // than its world pose. Scale is copied back from the prefab because the prefab
                    // may carry its own scale.
                    clone.CachedTransform.SetParent(root, false);
                    clone.CachedTransform.localRotation = Quaternion.identity;
                    clone.CachedTransform.localScale = prefab.transform.localScale;
                }
                // This runs even without a root, so an unparented clone sits at the world origin.
                clone.CachedTransform.localPosition = Vector3.zero;
            }
            return clone;
        }

        /// <summary>
        /// Load and spawn cannon prefab with passed ID and initialize it with passed IDs.
        /// </summary>
        public static ShipCannon SpawnShipCannon(int cannonID, int muzzleID, Transform root)
        {
            // This is the same three-digit padding as hulls, under the Cannons folder.
            string cannonPath = string.Format(CannonsPath, cannonID);
            var prefab = Resources.Load<ShipCannon>(cannonPath);
            if (prefab == null) { return null; }
            var clone = Instantiate<ShipCannon>(prefab);
            if (clone != null)
            {
                if (root != null)
                {
                    clone.CachedTransform.SetParent(root, false);
                    clone.CachedTransform.localRotation = Quaternion.identity;
                    clone.CachedTransform.localScale = prefab.transform.localScale;
                }
                clone.CachedTransform.localPosition = Vector3.zero;
                // Init runs only after the clone is parented and placed, so the cannon sees its
                // final transform.
                clone.Init(cannonID, muzzleID);
            }
            return clone;
        }

        /// <summary>
        /// Return true if point pos in battle area.
        /// </summary>
        public bool CanMoveTo(Vector3 pos)
        {
            // Points from GetRandomPointInArea have y = 0, so this holds only while the bounds
            // span zero on Y.
            return Bounds.Contains(pos);
        }

        /// <summary>
        /// Initialize enemy side. Do it only after initing player side.
        /// </summary>
        /// <param name="level">Player level.</param>
        /// <param name="config">Configuration of enemy ship.</param>
        /// <param name="pos">Normalized fixed coords for spawning point.
        /// For example pos (-1, 0.1) means random for x and 10% depth for y position.
        /// Set there x component -1 for random spawning from center, y component equals some imaginary markers.</param>
        public void InitEnemy(int level, ShipConfig config, Vector2 pos)
        {
            // Max health is set before current health, so the ship starts at full health. The
            // cannon is mounted on the hull's cannon point, not on the spawn point.
            EnemyMaxHealth = ParametersManager.Instance.GetFinalHealth(level, config.HullID);
            EnemyHealth = EnemyMaxHealth;
            var ship = SpawnShipHull(config.HullID, EnemySpawnPoint);
            ship.SetSail(config.SailID);
            var cannon = SpawnShipCannon(config.CannonID, config.MuzzleID, ship.Cannon);
            // The spawn position comes from pos. A negative component means that axis is random.
            EnemyManager.Instance.Init(EnemySpawnPoint, ship, cannon, GetRandomPointInArea(pos));
            // The ghost effect always starts hidden for a new enemy.
            SetEnemyGhostEffectState(false);
        }

        /// <summary>
        /// Initialize player side. Do it before initing enemy side.
        /// </summary>
        /// <param name="level">Player level data.</param>
        /// <param name="config">Configuration of player ship.</param>
        public void InitPlayer(int level, ShipConfig config)
        {
            // The player side spawns only a cannon, under PlayerSpawnPoint, and hands it to
            // AimManager. No hull is created here.
            PlayerMaxHealth = ParametersManager.Instance.GetFinalHealth(level, config.HullID);
            PlayerHealth = PlayerMaxHealth;
            AimManager.Instance.Cannon = SpawnShipCannon(config.CannonID, config.MuzzleID, PlayerSpawnPoint);
        }

        /// <summary>
        /// Change player evade chance according passed diemsionless speed factor.
        /// </summary>
        public void SetPlayerSpeedFactor(float factor)
        {
            // Evade is 15 times the factor, truncated toward zero. Factor 1 gives 15%, 0.5 gives 7
            // (not 7.5), and 2 gives 30.
            SetPlayerEvade((int)(15 * factor));
        }

        /// <summary>
        /// Change enemy model movement speed.
        /// </summary>
        public void SetEnemySpeedFactor(float factor)
        {
            // This throws if EnemySpawnPoint has no ShipMovement component.
            EnemySpawnPoint.GetComponent<ShipMovement>().SpeedFactor = factor;
        }

        /// <summary>
        /// Show or hide enemy ghost effect.
        /// </summary>
        public void SetEnemyGhostEffectState(bool state)
        {
            if (EnemyGhostEffectMount != null) { EnemyGhostEffectMount.SetActive(state); }
        }

        /// <summary>
        /// Change is player ship can be evaded on next shot.
        /// </summary>
        public void SetPlayerEvade(int evade)
        {
            PlayerEvadeChance = evade;
        }

        /// <summary>
        /// Change is enemy ship can be evaded on next shot.
        /// </summary>
        public void SetEnemyEvade(int evade)
        {
            EnemyEvadeChance = evade;
        }

        /// <summary>
        /// Return true if player evade incoming damage.
        /// </summary>
        public bool IsPlayerEvaded()
        {
            // The roll is 0 to 99, so the chance reads as a percent. A chance of 0 or less never
            // evades, and 100 or more always evades.
            return Rng.GetInt32Static(100) < PlayerEvadeChance;
        }

        /// <summary>
        /// Return true if enemy evade incoming damage.
        /// </summary>
        public bool IsEnemyEvaded()
        {
            return Rng.GetInt32Static(100) < EnemyEvadeChance;
        }

        /// <summary>
        /// Raise event OnShipDamaged with false key as enemy damaged.
        /// </summary>
        public void RaiseOnEnemyShipDamagedEvent(int damage)
        {
            // Health never drops below zero, so a damage value larger than the remaining health
            // reports the raw damage to listeners but only lowers health to 0.
            EnemyHealth = Mathf.Max(0, EnemyHealth - damage);
            // This passes the lost fraction from 0 to 1, for example 30 of 120 left gives 0.75. If
            // EnemyMaxHealth is zero, the integer/float division gives NaN or infinity.
            EnemyManager.Instance.SetDamage(1.0f - (float)EnemyHealth / EnemyMaxHealth);
            OnShipDamaged(false, damage);
        }

        /// <summary>
        /// Raise event OnShipDamaged with true key as player damaged.
        /// </summary>
        public void RaiseOnPlayerShipDamagedEvent(int damage)
        {
            // The player clamps at zero like the enemy, but drives the aim hit reaction instead of
            // a damage fraction.
            PlayerHealth = Mathf.Max(0, PlayerHealth - damage);
            AimManager.Instance.Hit();
            OnShipDamaged(true, damage);
        }

        /// <summary>
        /// Add passed point to player health. Health value clamped to correct values.
        /// </summary>
        public void HealPlayer(int hp)
        {
            // A negative hp also reduces health, but never below 0.
            PlayerHealth = Mathf.Clamp(PlayerHealth + hp, 0, PlayerMaxHealth);
        }

        /// <summary>
        /// Add passed point to enemy health. Health value clamped to correct values.
        /// </summary>
        public void HealEnemy(int hp)
        {
            EnemyHealth = Mathf.Clamp(EnemyHealth + hp, 0, EnemyMaxHealth);
        }
    }
}
