/*
 * Handles the single one-shot powerup each side may carry into a battle. Init reads the player's
 * equipped powerup from the profile and shows a button for it. It also rolls whether the enemy
 * gets a random powerup, and subscribes to player shots so that each shot gives the enemy a chance
 * to use its own. Using a powerup clears it from the ship data, sets the stored ID to -1 so it
 * cannot be used again, and plays a sound sequence. It then dispatches on the ID to a heal, a
 * projectile barrage, extra cannon damage, a speed factor or evasion, applied through ShipManager,
 * AimManager and EnemyManager.
 */
using Client.Common;
using Client.LocalLogics.PlayerProfileScene;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    internal sealed class PowerupManager : UnitySingleton<PowerupManager>
    {
        [SerializeField] UIButton _powerupBtn;
        [SerializeField] UITweener _powerupUsePopup;
        [SerializeField] AudioClip _powerupUseFX;

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event System.Action OnPlayerPowerupApplied = () => { };

        /// <summary>
        /// IDs here are zero-based, and -1 means no powerup is available.
        /// </summary>
        private int _playerPwpID;
        private int _playerPwpLevel;
        private int _enemyPwpID;
        private int _enemyPwpLevel;

        public void Init ()
        {
            // The profile stores the powerup one-based, with 0 for none: a stored 3 becomes ID 2,
            // and a stored 0 becomes -1, which hides the button.
            _playerPwpID = PlayerManager.Instance.Session.Profile.Ship.Powerup - 1;
            _powerupBtn.gameObject.SetActive (_playerPwpID >= 0);
            if (_playerPwpID >= 0)
            {
                _powerupBtn.onClick.Add (new EventDelegate (OnPowerupPressed));
                var playerLevel = PlayerManager.Instance.Session.Profile.Level;
                _playerPwpLevel = ParametersManager.Instance.GetPowerupLevel (_playerPwpID, playerLevel);
                _powerupBtn.GetComponentInChildren<UITexture> ().mainTexture = ShopPowerupVisualItem.GetIcon (_playerPwpID, _playerPwpLevel);
            }
            // The enemy gets a powerup only when this roll is below 70, and then only if its level
            // reaches that powerup's minimum player level.
            if (Rng.GetInt32Static (100) < 70)
            {
                _enemyPwpID = Rng.GetInt32Static (ParametersManager.Instance.GetPowerupTypesAmount ());
                var enemyLevel = PlayerManager.Instance.Session.EnemyLevel;
                if (enemyLevel >= ParametersManager.Instance.GetPowerupMinPlayerLevel (_enemyPwpID))
                {
                    _enemyPwpLevel = ParametersManager.Instance.GetPowerupLevel (_enemyPwpID, enemyLevel);
                }
                else
                {
                    Debug.LogWarningFormat ("[OMG] enemy too weak for having powerup {0}", _enemyPwpID);
                    _enemyPwpID = -1;
                }
            }
            else
            {
                Debug.LogWarning ("[OMG] no luck for enemy to have powerup");
                _enemyPwpID = -1;
            }
            _powerupUsePopup.enabled = false;
            // Every player shot calls UseEnemyPowerup, which decides whether the enemy acts now.
            AimManager.Instance.OnUserFired += OnUserFired;
        }

        public void UsePlayerPowerup ()
        {
            if (_playerPwpID >= 0)
            {
                // Writing 0 consumes the powerup in the profile data as well as for this battle.
                PlayerManager.Instance.Session.Profile.Ship.Powerup = 0;
                ApplyPowerup (true, _playerPwpID, _playerPwpLevel);
                _playerPwpID = -1;
                StartCoroutine (OnPowerupFX ());
                OnPlayerPowerupApplied ();
            }
        }

        public void UseEnemyPowerup ()
        {
            if (IsGoodTimeToUseEnemyPowerup ())
            {
                PlayerManager.Instance.Session.EnemyShip.Powerup = 0;
                ApplyPowerup (false, _enemyPwpID, _enemyPwpLevel);
                _enemyPwpID = -1;
                // Restarts the popup tween from its beginning so the enemy's use is announced; use
                // by the player shows no popup.
                _powerupUsePopup.ResetToBeginning ();
                _powerupUsePopup.enabled = true;
                StartCoroutine (OnPowerupFX ());
            }
        }

        private System.Collections.IEnumerator OnPowerupFX ()
        {
            var waiter = new WaitForSeconds (0.4f);
            for (var i = 0; i < 3; i++)
            {
                SoundManager.Instance.PlayFX (_powerupUseFX, SoundFXChannel.Second, true);
                yield return waiter;
            }
        }

        private void OnUserFired ()
        {
            UseEnemyPowerup ();
        }

        private bool IsGoodTimeToUseEnemyPowerup ()
        {
            // For healing (ID 0) the enemy waits until it is below half health: 40 of 100 gives
            // 0.4 and qualifies. Any other powerup is used on the first player shot.
            if (_enemyPwpID < 0)
            {
                return false;
            }
            switch (_enemyPwpID)
            {
                case 0:
                    return (ShipManager.Instance.EnemyHealth / (float)ShipManager.Instance.EnemyMaxHealth) < 0.5f;
            }
            return true;
        }

        private void ApplyPowerup (bool isPlayer, int pwpID, int pwpLevel)
        {
            // IDs outside 0 to 4 apply nothing.
            switch (pwpID)
            {
                case 0:
                    OnApplyPowerup0 (isPlayer, pwpLevel);
                    break;
                case 1:
                    StartCoroutine (OnApplyPowerup1 (isPlayer, pwpLevel));
                    break;
                case 2:
                    OnApplyPowerup2 (isPlayer, pwpLevel);
                    break;
                case 3:
                    OnApplyPowerup3 (isPlayer, pwpLevel);
                    break;
                case 4:
                    OnApplyPowerup4 (isPlayer, pwpLevel);
                    break;
            }
        }

        void OnPowerupPressed ()
        {
            // Presses are ignored while the UI is locked or aiming input is disabled, and the
            // button stays visible for a later press.
            if (!Globals.IsUILocked && AimManager.Instance.AllowUserInput)
            {
                _powerupBtn.gameObject.SetActive (false);
                UsePlayerPowerup ();
            }
        }

        private void OnApplyPowerup0 (bool isPlayer, int pwpLevel)
        {
            // The data is a percent of max health: 25 with a max of 400 heals 100.
            var heal = ParametersManager.Instance.GetPowerupData (0, pwpLevel);
            if (isPlayer)
            {
                ShipManager.Instance.HealPlayer ((int)((heal / 100.0f) * ShipManager.Instance.PlayerMaxHealth));
            }
            else
            {
                ShipManager.Instance.HealEnemy ((int)((heal / 100.0f) * ShipManager.Instance.EnemyMaxHealth));
            }
        }

        private System.Collections.IEnumerator OnApplyPowerup1 (bool isPlayer, int pwpLevel)
        {
            var count = ParametersManager.Instance.GetPowerupData (1, pwpLevel);
            // Each of the count projectiles deals a fixed 40 damage, dropping from (0, 10, 0)
            // every 0.25 s.
            var dmg = 40;
            var spawn = new Vector3 (0, 10, 0);
            var waiter = new WaitForSeconds (0.25f);
            var target = -Vector3.forward;
            for (var i = 0; i < count; i++)
            {
                var proj = ShipManager.Instance.StandardProjectiles.Get ().GetComponent<ShipProjectile> ();
                if (isPlayer)
                {
                    // Player shots land on random points of the enemy ship, while enemy shots all
                    // target the fixed point one unit along -z. Height is flattened to 0 in both
                    // cases.
                    target = EnemyManager.Instance.GetRandomPointInShip ();
                }
                target.y = 0;
                // The bot flag is the opposite of isPlayer, which marks the shot as the enemy's.
                proj.Launch (dmg, spawn, target, !isPlayer, 1.0f);
                yield return waiter;
            }
        }

        private void OnApplyPowerup2 (bool isPlayer, int pwpLevel)
        {
            var currDmg = ParametersManager.Instance.GetPowerupData (2, pwpLevel);
            if (isPlayer)
            {
                // Extra damage is a percent of base damage: 50 with a base of 80 gives 40.
                // SetAdditionalDamage replaces any earlier bonus rather than adding to it.
                AimManager.Instance.Cannon.SetAdditionalDamage ((int)((currDmg / 100.0f) * AimManager.Instance.Cannon.BaseDamage));
            }
            else
            {
                EnemyManager.Instance.Cannon.SetAdditionalDamage ((int)((currDmg / 100.0f) * EnemyManager.Instance.Cannon.BaseDamage));
            }
        }

        private void OnApplyPowerup3 (bool isPlayer, int pwpLevel)
        {
            var speedFactor = ParametersManager.Instance.GetPowerupData (3, pwpLevel);
            if (isPlayer)
            {
                // The percent becomes a multiplier: 20 gives 1.2.
                ShipManager.Instance.SetPlayerSpeedFactor (1f + (speedFactor / 100.0f));
            }
            else
            {
                ShipManager.Instance.SetEnemySpeedFactor (1f + (speedFactor / 100.0f));
            }
        }

        private void OnApplyPowerup4 (bool isPlayer, int pwpLevel)
        {
            var percent = ParametersManager.Instance.GetPowerupData (4, pwpLevel);
            if (isPlayer)
            {
                ShipManager.Instance.SetPlayerEvade (percent);
            }
            else
            {
                ShipManager.Instance.SetEnemyEvade (percent);
                // Only the enemy's evasion also turns on the ghost effect.
                ShipManager.Instance.SetEnemyGhostEffectState (true);
            }
        }
    }
}
