// Stand-in for LeopotamGroup's ToastManager and LoadingIndicator (LeopotamGroup.Notifications), written for this project.
using LeopotamGroup.Common;
using UnityEngine;

namespace LeopotamGroup.Notifications {
    /// <summary>Short messages; keeps the last one and prints it. Kept across scenes.</summary>
    public sealed class ToastManager : UnitySingleton<ToastManager> {
        /// <summary>The last message shown.</summary>
        public string LastToast { get; private set; }

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Shows a message.</summary>
        public void ShowToast (string text) {
            LastToast = text;
            Debug.Log ("[toast] " + text);
        }
    }

    /// <summary>Busy indicator; keeps its state and prints it. Kept across scenes.</summary>
    public sealed class LoadingIndicator : UnitySingleton<LoadingIndicator> {
        /// <summary>True while shown.</summary>
        public bool IsVisible { get; private set; }

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>Shows or hides it.</summary>
        public void Show (bool state) {
            IsVisible = state;
            Debug.Log (state ? "[loading] on" : "[loading] off");
        }
    }
}
