// Stand-in for LeopotamGroup's GoogleAnalyticsManager (LeopotamGroup.Analytics), written for this project: prints what it would send.
using LeopotamGroup.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LeopotamGroup.Analytics {
    /// <summary>Analytics service; prints each hit. Kept across scenes.</summary>
    public sealed class GoogleAnalyticsManager : UnitySingleton<GoogleAnalyticsManager> {
        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Screen view; no name means the active scene.</summary>
        public void TrackScreen (string screenName = null) {
            Debug.Log ("[analytics] screen " + (screenName ?? SceneManager.GetActiveScene ().name));
        }

        /// <summary>Event hit.</summary>
        public void TrackEvent (string category, string action, string label = null, string value = null) {
            Debug.Log (string.Format ("[analytics] event {0} / {1} / {2} / {3}", category, action, label, value));
        }
    }
}
