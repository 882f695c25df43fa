using System;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using LeopotamGroup.Serialization;
using UnityEngine;

namespace Client.Common {
    /// <summary>
    /// Cross-scene allocator. Stores player preferences and session.
    /// </summary>
    internal sealed class PlayerManager : UnitySingleton<PlayerManager> {
        #region Nested classes
        /// <summary>
        /// Container for managing user preferences.
        /// </summary>
        public class PlayerSettings {
            /// <summary>
            /// Sign that profile is temporary.
            /// </summary>
            [JsonName ("l3")]
            public bool IsTempAccount;

            /// <summary>
            /// User login.
            /// </summary>
            [JsonName ("l1")]
            public string Login = string.Empty;

            /// <summary>
            /// User password.
            /// </summary>
            [JsonName ("l2")]
            public string Password = string.Empty;

            /// <summary>
            /// User volume of sound.
            /// </summary>
            [JsonName ("o1")]
            public float SoundVolume = 1.0f;

            /// <summary>
            /// User volume of music.
            /// </summary>
            [JsonName ("o2")]
            public float MusicVolume = 1.0f;

            /// <summary>
            /// Sign that user should never be asked to rate the app again.
            /// </summary>
            [JsonName ("r1")]
            public bool IsNeverRateAgain;

            /// <summary>
            /// Total count of days with rate requests.
            /// </summary>
            [JsonName ("r2")]
            public int RatedDays;

            /// <summary>
            /// Last day when application was rated.
            /// </summary>
            [JsonName ("r3")]
            public int LastRatedDay;

            /// <summary>
            /// Count of rate request done today.
            /// </summary>
            [JsonName ("r4")]
            public int RatedLastDayAttempts;

            /// <summary>
            /// Apply loaded preferences.
            /// </summary>
            public void Apply () {
                // Sound counts as enabled only when its volume is above zero. ValidateMusic is
                // called last so it runs with both new volumes already on SoundManager.
                NGUITools.soundVolume = SoundVolume;
                Globals.IsSoundEnable = SoundVolume > 0f;
                UnitySingleton<SoundManager>.Instance.SoundVolume = SoundVolume;
                UnitySingleton<SoundManager>.Instance.MusicVolume = MusicVolume;
                UnitySingleton<SoundManager>.Instance.ValidateMusic ();
            }
        }

        /// <summary>
        /// Player game session.
        /// </summary>
        public sealed class GameSession {
            /// <summary>
            /// Last defeat.
            /// </summary>
            public bool IsWeLost;

            /// <summary>
            /// Server player nick.
            /// </summary>
            public string PlayerFriendlyName;

            /// <summary>
            /// Server enemy nick.
            /// </summary>
            public string EnemyName;

            /// <summary>
            /// Server enemy amount of experience.
            /// </summary>
            public int EnemyExp;

            /// <summary>
            /// Server enemy ship.
            /// </summary>
            public ShipConfig EnemyShip;

            /// <summary>
            /// Entry point address from url query string arguments.
            /// </summary>
            public string LastEntryPointAddress;

            /// <summary>
            /// Reward for last battle.
            /// </summary>
            public int[] Reward = new int[2];

            /// <summary>
            /// Local cached account information.
            /// </summary>
            public PlayerProfile Profile = new PlayerProfile ();

            /// <summary>
            /// Server time from last request.
            /// </summary>
            public DateTime LastNetworkTime = DateTime.UtcNow;

            /// <summary>
            /// Is tutorial was passed.
            /// </summary>
            public bool IsTutorialPassed {
                // Profile is a public field and may be set to null; a null profile reads as
                // tutorial not passed.
                get { return Profile != null && Profile.IsTutorialPassed; }
            }

            /// <summary>
            /// Level of enemy because of it experience.
            /// </summary>
            public int EnemyLevel {
                // Computed from EnemyExp on every read and never stored, so it follows EnemyExp at
                // once.
                get { return UnitySingleton<ParametersManager>.Instance.GetLevelByExp (EnemyExp); }
            }

            /// <summary>
            /// Reset values.
            /// </summary>
            public void ResetReward () {
                // Cleared in place rather than replaced, so anyone holding this array sees the
                // zeros. The length stays whatever the array was created with (2 by default).
                for (var i = 0; i < Reward.Length; i++) {
                    Reward[i] = 0;
                }
            }
        }
        #endregion

        /// <summary>
        /// Needed amount of days to rate the game.
        /// </summary>
        public const int RateDays = 3;

        /// <summary>
        /// Amount of rate requests per day.
        /// </summary>
        public const int RateAttemptsPerDay = 2;

        /// <summary>
        /// Key for serialized settings in PlayerPrefs API.
        /// </summary>
        const string SettingsKey = "settings";

        /// <summary>
        /// Current player preferences.
        /// </summary>
        public PlayerSettings Settings { get; private set; }

        /// <summary>
        /// Current player session.
        /// </summary>
        public GameSession Session { get; private set; }

        /// <summary>
        /// The session is created before preferences load. Saving right after loading writes back
        /// the settings in use, so a missing or unreadable stored value is replaced by the
        /// defaults.
        /// </summary>
        protected override void OnConstruct () {
            // preserve this monsterous object between scenes.
            DontDestroyOnLoad (gameObject);
            // initialize session.
            Session = new GameSession ();
            // load player preferences.
            LoadPreferences ();
            // cache values.
            SavePreferences ();
        }

        /// <summary>
        /// Loads preferences from file.
        /// </summary>
        void LoadPreferences () {
            // With no stored value the deserializer gets null. Whether it returns null or throws
            // for a missing or malformed string, the null check below falls back to defaults.
            var str = PlayerPrefs.GetString (SettingsKey, null);
            Settings = null;
            try {
                Settings = JsonSerialization.Deserialize<PlayerSettings> (str);
            } catch {
                // deserialization failed.
            }
            if (Settings == null) {
                Settings = new PlayerSettings ();
            }
            // Runs on both loaded and default settings, so volumes always reach NGUI and
            // SoundManager at startup.
            Settings.Apply ();
        }

        /// <summary>
        /// Save current preferences.
        /// </summary>
        public void SavePreferences () {
            // On a serialization error the stored value is left unchanged. PlayerPrefs may not
            // write to disk until PlayerPrefs.Save is called or the app quits.
            try {
                PlayerPrefs.SetString (SettingsKey, JsonSerialization.Serialize (Settings));
            } catch {
                // serialization failed.
            }
        }
    }
}
