/*
 * Runs one battle screen. Start checks the connection, fills in placeholder names and ships where
 * the session lacks them, sets up both ships and powerups, then fades in. Damage events from
 * ShipManager decide the outcome through OnGameOver, which stops aiming, reports analytics and
 * sends the result to the server. LateUpdate redraws the health bars each frame and picks the win
 * or lose mode once the enemy is dead. Button handlers switch game modes; all of them are gated by
 * Globals.IsUILocked, which sailing to port holds while it waits for the server.
 */
using UnityEngine;
using LeopotamGroup.Common;
using LeopotamGroup.Network;
using LeopotamGroup.FX;
using LeopotamGroup.Analytics;
using LeopotamGroup.Notifications;
using LeopotamGroup.NguiExtensions;
using Client.Common;

namespace Client.LocalLogics.BattleScene {
    /// <summary>
    /// Main logic of battle screen.
    /// </summary>
    [RequireComponent(typeof(LevelupLogic))]
    internal sealed class BattleSceneLogic : MonoBehaviour {
        /// <summary>
        /// Text of player's profile name.
        /// </summary>
        public UILabel PlayerName;

        /// <summary>
        /// Text of enemy profile name.
        /// </summary>
        public UILabel EnemyName;

        /// <summary>
        /// Player's health progress bar.
        /// </summary>
        public UIProgressBar PlayerHealth;

        /// <summary>
        /// Enemy's health progress bar.
        /// </summary>
        public UIProgressBar EnemyHealth;

        /// <summary>
        /// Set once, when LateUpdate sees the enemy dead. After that, the win or lose mode is not
        /// chosen again and OnGameOver no longer switches to DurakSails.
        /// </summary>
        bool _isFinished;

        /// <summary>
        /// OnGameOver subtracts this to report battle length in whole seconds: a start at 12.4 and
        /// an end at 95.9 reports "83".
        /// </summary>
        float _startTime;

        LevelupLogic _levelupLogic;

        void OnEnable () {
            ShipManager.Instance.OnShipDamaged += OnShipDamaged;
            PowerupManager.Instance.OnPlayerPowerupApplied += OnPlayerPowerupApplied;
            NetworkManager.Instance.Validate ();
            NetworkManager.Instance.OnConnectionClosed += OnNetworkDisconnected;
        }

        /// <summary>
        /// Each unsubscribe is guarded by IsInstanceCreated, so managers without an instance are
        /// skipped rather than reached through Instance.
        /// </summary>
        void OnDisable () {
            if (PowerupManager.IsInstanceCreated ()) {
                PowerupManager.Instance.OnPlayerPowerupApplied -= OnPlayerPowerupApplied;
            }
            if (ShipManager.IsInstanceCreated ()) {
                ShipManager.Instance.OnShipDamaged -= OnShipDamaged;
            }
            if (NetworkManager.IsInstanceCreated ()) {
                NetworkManager.Instance.OnConnectionClosed -= OnNetworkDisconnected;
            }
        }

        /// <summary>
        /// The reason is ignored, so any closed connection leads back to the main menu.
        /// </summary>
        void OnNetworkDisconnected (string reason) {
            RedirectToLogin ();
        }

        void RedirectToLogin () {
            ScreenManager.Instance.NavigateTo ("MainMenu", false);
        }

        void Start () {
            _levelupLogic = GetComponent<LevelupLogic> ();
            // The cast drops the fraction, so 7.8 seconds since startup seeds with 7.
            Rng.SetSeedStatic ((ulong) Time.realtimeSinceStartup);
            // The reward is cleared before the connection check, so it is cleared even when the
            // screen redirects.
            PlayerManager.Instance.Session.ResetReward ();
            FadeManager.Instance.SetFade (1f, false);
            // Without a connection, the rest of setup is skipped and the ships are never
            // initialised.
            if (!NetworkManager.Instance.IsConnected) {
                RedirectToLogin ();
                return;
            }
            // These placeholders let the labels and ship setup below run when the session arrives
            // without this data.
            if (PlayerManager.Instance.Session.PlayerFriendlyName == null) {
                PlayerManager.Instance.Session.PlayerFriendlyName = "My long social name";
            }
            if (PlayerManager.Instance.Session.Profile.Ship == null) {
                Debug.Log ("INVALID SHIP");
                PlayerManager.Instance.Session.Profile.Ship = new ShipConfig ();
            }
            if (PlayerManager.Instance.Session.EnemyShip == null) {
                PlayerManager.Instance.Session.EnemyShip = new ShipConfig ();
                PlayerManager.Instance.Session.EnemyName = "Super Fast Enemy";
            }
            PlayerName.text = UILocalize2.FixRtl (PlayerManager.Instance.Session.PlayerFriendlyName, false);
            EnemyName.text = UILocalize2.FixRtl (PlayerManager.Instance.Session.EnemyName, false);
            ShipManager.Instance.InitEnemy (PlayerManager.Instance.Session.EnemyLevel, PlayerManager.Instance.Session.EnemyShip, -Vector2.one);
            ShipManager.Instance.InitPlayer (PlayerManager.Instance.Session.Profile.Level, PlayerManager.Instance.Session.Profile.Ship);
            PowerupManager.Instance.Init ();
            // This runs after both ships are initialised, so the bars read their starting health.
            UpdateVisuals ();
            GameModesManager.Instance.SetMode (GameModesManager.GameMode.StartBattle);
            // The matching scene locked the UI while the battle loaded.
            Globals.IsUILocked = false;
            // The fade goes from the full value set earlier in Start down to 0 over 0.5 seconds.
            FadeManager.Instance.StartFadeTo (0f, 0.5f, null, null, false);
            _startTime = Time.realtimeSinceStartup;
            GoogleAnalyticsManager.Instance.TrackScreen ();
        }

        /// <summary>
        /// Updates health of all attached views.
        /// </summary>
        void UpdateVisuals () {
            // The float cast avoids integer division. For 30 of 120, integer division would give
            // 0, while this gives 0.25, which shows red.
            PlayerHealth.value = (float) ShipManager.Instance.PlayerHealth / ShipManager.Instance.PlayerMaxHealth;
            PlayerHealth.foregroundWidget.color = GetHealthColor (PlayerHealth.value);
            EnemyHealth.value = (float) ShipManager.Instance.EnemyHealth / ShipManager.Instance.EnemyMaxHealth;
            EnemyHealth.foregroundWidget.color = GetHealthColor (EnemyHealth.value);
        }

        /// <summary>
        /// Return color for specified health.
        /// </summary>
        /// <param name="normalizedHealth">Normalized health.</param>
        Color GetHealthColor (float normalizedHealth) {
            // For example, 0.5 gives yellow, exactly 0.66 gives yellow and 0.67 gives green.
            if (normalizedHealth <= 0.33f) {
                return Color.red;
            }
            return normalizedHealth <= 0.66f ? Color.yellow : Color.green;
        }

        /// <summary>
        /// Work with specific game rules for finished battle.
        /// </summary>
        /// <param name="isPlayerLost">Is player lost?</param>
        void OnGameOver (bool isPlayerLost) {
            // AimManager.IsDead makes this run once. A later call from damage or from confirming
            // exit returns here, so the result is stored and reported only once.
            if (AimManager.Instance.IsDead) {
                return;
            }
            PlayerManager.Instance.Session.IsWeLost = isPlayerLost;
            AimManager.Instance.IsDead = true;
            AimManager.Instance.AllowUserInput = false;
            if (AimManager.Instance.Cannon != null) {
                AimManager.Instance.Cannon.IsLocked = true;
            }
            // DurakSails is skipped if LateUpdate has already switched to a win or lose mode.
            if (!_isFinished) {
                GameModesManager.Instance.SetMode (GameModesManager.GameMode.DurakSails);
            }
            GoogleAnalyticsManager.Instance.TrackEvent ("Battle", "Results", isPlayerLost ? "Lost" : "Won", "1");
            GoogleAnalyticsManager.Instance.TrackEvent ("Battle", "Results", "Time", ((int) (Time.realtimeSinceStartup - _startTime)).ToString ());
            if (NetworkManager.Instance.IsConnected) {
                // Remaining player health is sent as a truncated percentage: 45 of 120 gives 37.5,
                // which is sent as 37. A loss by damage sends 0.
                NetworkManager.Instance.EndBattle (isPlayerLost, (int) ((float) ShipManager.Instance.PlayerHealth / ShipManager.Instance.PlayerMaxHealth * 100f), (err, data) => {
                    if (err == null && data != null) {
                        // CheckNewLevel reads element 0 of this array as the experience gained.
                        PlayerManager.Instance.Session.Reward = LeopotamGroup.Serialization.JsonSerialization.Deserialize<int[]> (data);
                        CheckNewLevel ();
                    }
                });
            }
        }

        void CheckNewLevel () {
            // The session profile still holds its battle-time values until OnSailToPortPressed
            // replaces it, so 90 experience plus a reward of 20 is looked up as 110.
            int exp = PlayerManager.Instance.Session.Profile.Exp + PlayerManager.Instance.Session.Reward[0];
            int level = ParametersManager.Instance.GetLevelByExp (exp);
            if (PlayerManager.Instance.Session.Profile.Level != level) {
                // Only these milestone levels are tracked; any other new level sends no event.
                switch (level) {
                    case 2:
                    case 5:
                    case 10:
                    case 20:
                    case 30:
                    case 40:
                    case 50:
                    case 60:
                        GoogleAnalyticsManager.Instance.TrackEvent ("Level", "User reached level " + level);
                        break;
                }
            }
        }

        void LateUpdate () {
            UpdateVisuals ();
            // The mode follows IsWeLost, which OnGameOver sets before the enemy sails away or
            // dies.
            if (!_isFinished && EnemyManager.Instance.IsDead) {
                _isFinished = true;
                GameModesManager.Instance.SetMode (PlayerManager.Instance.Session.IsWeLost ? GameModesManager.GameMode.GlorySails_Lose : GameModesManager.GameMode.GlorySails_Win);
            }
        }

        void OnShipDamaged (bool isPlayer, int damage) {
            UpdateVisuals ();
            // Both healths are read whichever ship was hit. Player health is checked first, so if
            // both reach 0 the battle counts as lost.
            if (ShipManager.Instance.PlayerHealth == 0) {
                OnGameOver (true);
                EnemyManager.Instance.SailAway ();
            } else if (ShipManager.Instance.EnemyHealth == 0) {
                OnGameOver (false);
                EnemyManager.Instance.Die ();
            }
        }

        void OnPlayerPowerupApplied () {
            NetworkManager.Instance.UsePowerup ();
            GoogleAnalyticsManager.Instance.TrackEvent ("Battle", "Powerup used");
        }

        public void OnExitPressed () {
            // Presses are ignored while the UI is locked, such as while OnSailToPortPressed waits
            // for the profile.
            if (Globals.IsUILocked) {
                return;
            }
            // During the battle, exit asks for confirmation. In the win or lose modes it acts as
            // sailing to port. In any other mode it does nothing.
            switch (GameModesManager.Instance.CurrentMode) {
                case GameModesManager.GameMode.StartBattle:
                    GameModesManager.Instance.SetMode (GameModesManager.GameMode.ConfirmExit);
                    break;
                case GameModesManager.GameMode.GlorySails_Win:
                case GameModesManager.GameMode.GlorySails_Lose:
                    OnSailToPortPressed ();
                    break;
            }
        }

        public void OnExitAcceptPressed () {
            // Once player health is 0 the battle is already lost, so the confirm dialog does
            // nothing.
            if (Globals.IsUILocked || ShipManager.Instance.PlayerHealth <= 0) {
                return;
            }
            // Confirming exit counts as a loss and sends the enemy away, as a loss by damage does.
            OnGameOver (true);
            EnemyManager.Instance.SailAway ();
        }

        public void OnExitDeniedPressed () {
            if (Globals.IsUILocked || ShipManager.Instance.PlayerHealth <= 0) {
                return;
            }
            GameModesManager.Instance.SetMode (GameModesManager.GameMode.StartBattle);
        }

        public void OnSailToPortPressed () {
            if (Globals.IsUILocked) {
                return;
            }
            // The lock stays on if the Levelup mode is entered, and it is released only on the
            // path that fades out to the profile screen.
            LoadingIndicator.Instance.Show (true);
            Globals.IsUILocked = true;
            NetworkManager.Instance.GetProfile ((err, data) => {
                LoadingIndicator.Instance.Show (false);
                // Level-up is checked before the profile is replaced below, so it compares against
                // the profile held during the battle, not the fresh one from the server. A failed
                // request keeps the profile held.
                var isLevelUp = _levelupLogic.IsLevelUp ();
                if (err == null) {
                    PlayerManager.Instance.Session.Profile = LeopotamGroup.Serialization.JsonSerialization.Deserialize<PlayerProfile> (data);
                }
                if (isLevelUp) {
                    GameModesManager.Instance.SetMode (GameModesManager.GameMode.Levelup);
                    return;
                }
                Globals.IsUILocked = false;
                // Navigation happens in the fade's completion callback, so the profile screen
                // opens only after the fade to 1 finishes.
                FadeManager.Instance.StartFadeTo (1f, 0.5f, (d) => {
                    ScreenManager.Instance.NavigateTo ("PlayerProfile", false);
                }, null, false);
            });
        }
    }
}
