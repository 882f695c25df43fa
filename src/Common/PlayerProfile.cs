using LeopotamGroup.Common;
using LeopotamGroup.Serialization;

namespace Client.Common {
    /// <summary>
    /// Information about player state in current session.
    /// </summary>
    public sealed class PlayerProfile {
        /// <summary>
        /// Access limit for hulls selection.
        /// </summary>
        [JsonName ("ah")]
        public int AllowedHulls;

        /// <summary>
        /// Access limit for sails selection.
        /// </summary>
        [JsonName ("as")]
        public int[] AllowedSails = new int[1];

        /// <summary>
        /// Access limit for cannons selection.
        /// </summary>
        [JsonName ("ac")]
        public int AllowedCannons;

        /// <summary>
        /// Access limit for powerups selection.
        /// </summary>
        [JsonName ("ap")]
        public int[] AllowedPowerups = new int[1];

        /// <summary>
        /// Current user statistics state.
        /// </summary>
        [JsonName ("ach")]
        public int[] Achievements = new int[9];

        /// <summary>
        /// Total count of wins.
        /// </summary>
        [JsonName ("w")]
        public int Wins;

        /// <summary>
        /// Count of fights only with pirates.
        /// </summary>
        [JsonName ("pw")]
        public int PureWins;

        /// <summary>
        /// Count of escapes in battles.
        /// </summary>
        [JsonName ("es")]
        public int Escapes;

        /// <summary>
        /// Is tutorial was played.
        /// </summary>
        [JsonName ("tp")]
        public bool IsTutorialPassed;

        /// <summary>
        /// Current config: hull, sail, cannon, muzzle and chamber of ship.
        /// </summary>
        [JsonName ("s")]
        public ShipConfig Ship;

        /// <summary>
        /// Exp count.
        /// </summary>
        [JsonName ("e")]
        public int Exp;

        /// <summary>
        /// Current amount of money.
        /// </summary>
        [JsonName ("m")]
        public int Money;

        /// <summary>
        /// Total amount of money that was earned.
        /// </summary>
        [JsonName ("tm")]
        public int TotalMoney;

        /// <summary>
        /// Current amount of gems.
        /// </summary>
        [JsonName ("g")]
        public int Gems;

        /// <summary>
        /// End time for 2x rum powerup.
        /// </summary>
        [JsonName ("r2")]
        public string Rum2xEndTime = "0";

        /// <summary>
        /// End time for 4x rum powerup.
        /// </summary>
        [JsonName ("r4")]
        public string Rum4xEndTime = "0";

        /// <summary>
        /// Next available time for barrel of rum.
        /// </summary>
        [JsonName ("b")]
        public string BarrelRewardTime = "0";

        /// <summary>
        /// Current level based on amount of exp.
        /// </summary>
        [JsonIgnore]
        public int Level {
            // Not serialized (JsonIgnore). It is recalculated from Exp through ParametersManager
            // on every read, so changing Exp changes Level at once. Every read needs a
            // ParametersManager instance. A change to the level table in ParametersManager also
            // changes the level shown for an existing profile, with no stored value to migrate.
            get { return UnitySingleton<ParametersManager>.Instance.GetLevelByExp (Exp); }
        }
    }
}
