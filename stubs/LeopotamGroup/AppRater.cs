// Stand-in for LeopotamGroup's AppRater (LeopotamGroup.Mobile), written for this project: prints instead of opening the store page.
using LeopotamGroup.Common;
using UnityEngine;

namespace LeopotamGroup.Mobile {
    /// <summary>Opens the app's store page (here: prints it). Kept across scenes.</summary>
    public sealed class AppRater : UnitySingleton<AppRater> {
        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Opens the store page.</summary>
        public void Rate () {
            Debug.Log ("[store page] open the app's page");
        }
    }
}
