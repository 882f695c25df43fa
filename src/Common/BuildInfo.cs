namespace Client.Common {
    /// <summary>
    /// Information set by the build.
    /// </summary>
    sealed class BuildInfo {
        /// <summary>
        /// The one instance.
        /// </summary>
        public static readonly BuildInfo Instance = new BuildInfo ();

        /// <summary>
        /// Version of the application, as the build sets it.
        /// </summary>
        public string AppVersion { get; private set; }

        BuildInfo () {
            AppVersion = typeof (BuildInfo).Assembly.GetName ().Version.ToString (3);
        }
    }
}
