/*
 * Caches layer indices, a ship layer mask and object tag strings as static values, so callers skip
 * repeated name lookups.
 */
using UnityEngine;

namespace Client.Common {
    public static class Layers {
        public static readonly int UI = LayerMask.NameToLayer ("UI");
        public static readonly int Ship = LayerMask.NameToLayer ("Ship");
        /// <summary>
        /// Only the Ship layer's bit is set.
        /// </summary>
        public static readonly LayerMask ShipMask = 1 << Ship;
        public static readonly string UnitTag = "Unit";
        public static readonly string BallTag = "Ball";
    }
}
