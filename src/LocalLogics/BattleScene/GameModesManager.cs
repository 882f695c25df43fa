/*
 * Switches the battle screen between its UI states. SetMode shows the single GameModes entry at
 * the given index and starts the music listed for that index. When that entry is the victory,
 * defeat or level-up root, it also blurs the background and fills the result labels. Those labels
 * read the enemy name, the experience reward and the money reward from the current player session.
 */
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.NguiExtensions;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    public class GameModesManager : UnitySingleton<GameModesManager>
    {
        /// <summary>
        /// Indexes into GameModes.
        /// </summary>
        public static class GameMode
        {
            public const int StartBattle = 0;
            public const int ConfirmExit = 1;
            public const int DurakSails = 2;
            public const int GlorySails_Win = 3;
            public const int GlorySails_Lose = 4;
            public const int Levelup = 5;
        }

        public GameObject BackgroundBlur;
        public GameObject VictoryRoot;
        public GameObject DefeatRoot;
        public GameObject LevelupRoot;
        public UILabel Level;
        public UISlider ExpSlider;
        public UILabel ExpValue;
        public UILabel MoneyValue;
        public UILabel[] EnemyNames;
        public GameObject[] GameModes;
        public string[] MusicForModes;

        public int CurrentMode { get; private set; }

        private void Start ()
        {
        }

        private void UpdateVisuals ()
        {
            // Every label gets the same enemy name, passed through the right-to-left fix.
            foreach (var name in EnemyNames)
            {
                name.text = UILocalize2.FixRtl (PlayerManager.Instance.Session.EnemyName, true);
            }
            // Experience and money are filled only when the battle was not lost; after a loss
            // those labels keep their previous text.
            if (!PlayerManager.Instance.Session.IsWeLost)
            {
                var exp = PlayerManager.Instance.Session.Profile.Exp + PlayerManager.Instance.Session.Reward[0];
                var lvl = ParametersManager.Instance.GetLevelByExp (exp);
                Level.text = lvl.ToString ();
                var expMin = ParametersManager.Instance.GetExpByLevel (lvl);
                var expMax = ParametersManager.Instance.GetExpByLevel (lvl + 1);
                // Progress within the current level: exp 150 with level bounds 100 and 200 gives
                // 0.5.
                ExpSlider.value = (float)(exp - expMin) / (expMax - expMin);
                // The format always shows a sign: 25 becomes "+25", -5 becomes "-5" and 0 becomes
                // "+0".
                ExpValue.text = PlayerManager.Instance.Session.Reward[0].ToString ("+#;-#;+0");
                MoneyValue.text = PlayerManager.Instance.Session.Reward[1].ToString ("+#;-#;+0");
            }
        }

        public void SetMode (int mode)
        {
            CurrentMode = mode;
            // An index outside the array, such as -1, hides every mode.
            for (var i = 0; i < GameModes.Length; i++)
            {
                GameModes[i].SetActive (i == mode);
            }
            var isPopup = mode >= 0 && mode < GameModes.Length && (GameModes[mode] == VictoryRoot || GameModes[mode] == DefeatRoot || GameModes[mode] == LevelupRoot);
            BackgroundBlur.SetActive (isPopup);
            if (isPopup)
            {
                UpdateVisuals ();
            }
            // Music changes only when the index has a non-empty track name.
            if (mode >= 0 && mode < MusicForModes.Length && !string.IsNullOrEmpty (MusicForModes[mode]))
            {
                LeopotamGroup.FX.SoundManager.Instance.PlayMusic (MusicForModes[mode]);
            }
        }
    }
}
