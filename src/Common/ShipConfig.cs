using System;
using LeopotamGroup.Serialization;

namespace Client.Common {
    /// <summary>
    /// Ship description.
    /// </summary>
    [Serializable]
    public class ShipConfig {
        /// <summary>
        /// ID of current ship hull.
        /// </summary>
        [JsonName ("h")]
        public int HullID;
        /// <summary>
        /// ID of current ship sail.
        /// </summary>
        [JsonName ("s")]
        public int SailID;
        /// <summary>
        /// ID of current ship cannon.
        /// </summary>
        [JsonName ("c")]
        public int CannonID;
        /// <summary>
        /// ID of current ship muzzle.
        /// </summary>
        [JsonName ("cm")]
        public int MuzzleID;
        /// <summary>
        /// ID of current ship chamber.
        /// </summary>
        [JsonName ("cc")]
        public int ChamberID;
        /// <summary>
        /// ID of current ship powerup.
        /// </summary>
        [JsonName ("p")]
        public int Powerup;
    }
}
