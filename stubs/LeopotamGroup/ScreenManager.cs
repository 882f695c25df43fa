// Stand-in for LeopotamGroup's ScreenManager (LeopotamGroup.Common), written for this project.
using UnityEngine.SceneManagement;

namespace LeopotamGroup.Common {
    /// <summary>Scene navigation, kept across scenes.</summary>
    public sealed class ScreenManager : UnitySingleton<ScreenManager> {
        /// <summary>Name of the scene left by the last NavigateTo.</summary>
        public string PreviousName { get; private set; }

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Loads the named scene; saveHistory has no effect here.</summary>
        public void NavigateTo (string screenName, bool saveHistory = false) {
            PreviousName = SceneManager.GetActiveScene ().name;
            SceneManager.LoadScene (screenName);
        }
    }
}
