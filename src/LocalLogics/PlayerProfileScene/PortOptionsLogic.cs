namespace Client.LocalLogics.PlayerProfileScene
{
    using Client.Common;
    using LeopotamGroup.Common;
    using UnityEngine;

    /// <summary>
    /// Keeps the options panel's sound and music sliders in step with the player settings and
    /// applies slider and language-button changes back to them.
    /// </summary>
    internal sealed class PortOptionsLogic : MonoBehaviour
    {
        /// <summary>
        /// Для заблокированного состояния панелей, ди выключения.
        /// </summary>
        private bool _isLocked;
  
        /// <summary>
        /// Обновить состояние слайдеров звука, музыки. Пока идёт обновление, _isLocked = true,
        ///   чтобы обработчики изменения значений не срабатывали.
        /// </summary>
        public void UpdateVisuals()
        {
            // Set before writing slider values, because assigning slider.value fires the change
            // handlers, which would otherwise write the same values back and call Apply once per
            // slider.
            _isLocked = true;

            if (_soundSliders != null)
            {
                foreach (var slider in _soundSliders)
                {
                    slider.value = UnitySingleton<PlayerManager>.Instance.Settings.SoundVolume;
                }
            }

            if (_musicSliders != null)
            {
                foreach (var slider in _musicSliders)
                {
                    slider.value = UnitySingleton<PlayerManager>.Instance.Settings.MusicVolume;
                }
            }

            // Must be cleared after both loops; if it stayed true, the player's own slider and
            // language changes would be ignored.
            _isLocked = false;
        }

        /// <summary>
        /// НЕ ТРОГАТЬ. Обработка событий евента EventDelegate.
        /// </summary>
        public void OnMusicValueChanged()
        {
            // UIProgressBar.current is only set while NGUI is raising the change event, so this
            // handler works only as an EventDelegate target.
            if (!Globals.IsUILocked && !_isLocked)
            {
                UnitySingleton<PlayerManager>.Instance.Settings.MusicVolume = UIProgressBar.current.value;
                // Apply runs on every slider change, so dragging applies the settings many times.
                UnitySingleton<PlayerManager>.Instance.Settings.Apply();
            }
        }

        /// <summary>
        /// НЕ ТРОГАТЬ. Обработка событий евента EventDelegate.
        /// </summary>
        public void OnSoundValueChanged()
        {
            if (!Globals.IsUILocked && !_isLocked)
            {
                UnitySingleton<PlayerManager>.Instance.Settings.SoundVolume = UIProgressBar.current.value;
                UnitySingleton<PlayerManager>.Instance.Settings.Apply();
            }
        }

        /// <summary>
        /// НЕ ТРОГАТЬ. Обработка событий евента EventDelegate.
        /// </summary>
        public void OnLangPressed()
        {
            if (!Globals.IsUILocked && !_isLocked)
            {
                // The button's GameObject name is used as the language code, so language buttons
                // must be named exactly as the Localization languages.
                Localization.language = UIButton.current.gameObject.name;
            }
        }

        /// <summary>
        /// Громкость звуков.
        /// </summary>
        [SerializeField]
        private UISlider[] _soundSliders;
        /// <summary>
        /// Громкость музыки.
        /// </summary>
        [SerializeField]
        private UISlider[] _musicSliders;
    }
}
