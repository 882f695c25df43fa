namespace Client.Common {
    /// <summary>
    /// State shared by every scene.
    /// </summary>
    static class Globals {
        /// <summary>
        /// Input is ignored while it is true.
        /// </summary>
        public static bool IsUILocked;

        /// <summary>
        /// Sound is on: its volume is above zero.
        /// </summary>
        public static bool IsSoundEnable;
    }
}
