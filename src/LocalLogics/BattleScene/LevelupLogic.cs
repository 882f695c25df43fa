/*
 * Builds the level-up popup. IsLevelUp works out the level the player will have after this
 * battle's experience reward, and when it differs from the stored profile level it fills the popup
 * for that level. The popup shows either a special panel for level 2, or the first unlock found
 * for the level (hull, then cannon, muzzle, chamber, powerup) together with money and gem rewards.
 * OnShown then returns control to the profile screen through a fade.
 */
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using UnityEngine;

namespace Client.LocalLogics.BattleScene
{
    sealed class LevelupLogic : MonoBehaviour
    {
        /// <summary>
        /// Icon paths take a three-digit zero-padded ID, so hull 7 loads "Hulls/Icons/007".
        /// </summary>
        const string HullSpritePath = "Hulls/Icons/{0:D3}";
        const string CannonSpritePath = "Cannons/Icons/{0:D3}";

        [SerializeField] UILabel _level;
        [SerializeField] GameObject _specialUnlockRoot;
        [SerializeField] GameObject _UnlockItemRoot;
        [SerializeField] UITexture _unlockItemIcon;
        [SerializeField] GameObject _noUnlockItemRoot;
        [SerializeField] GameObject _resourcesRoot;
        [SerializeField] UILabel _money;
        [SerializeField] UILabel _gems;

        public void OnShown ()
        {
            // Releases the UI lock, then starts a fade whose completion callback navigates to the
            // PlayerProfile screen.
            Globals.IsUILocked = false;
            FadeManager.Instance.StartFadeTo (1.0f, 0.5f, (d) =>
            {
                ScreenManager.Instance.NavigateTo ("PlayerProfile");
            });
        }

        public bool IsLevelUp ()
        {
            // Uses profile experience plus the pending reward, the same sum GameModesManager
            // displays, so both screens agree on the new level.
            var exp = PlayerManager.Instance.Session.Profile.Exp + PlayerManager.Instance.Session.Reward[0];
            var currentLevel = ParametersManager.Instance.GetLevelByExp (exp);
            if (PlayerManager.Instance.Session.Profile.Level == currentLevel)
            {
                return false;
            }
            UpdateVisuals (currentLevel);
            return true;
        }

        void UpdateVisuals (int level)
        {
            _level.text = level.ToString ();
            // Level 2 shows only the special panel and hides the item, no-item and resource
            // panels.
            if (level == 2)
            {
                _specialUnlockRoot.SetActive (true);
                _UnlockItemRoot.SetActive (false);
                _noUnlockItemRoot.SetActive (false);
                _resourcesRoot.SetActive (false);
                return;
            }
            var hasItemToShow = true;
            var path = string.Empty;
            // A lookup returning -1 means nothing of that kind unlocks at this level. The first
            // kind found wins, so a level that unlocks both a hull and a cannon shows only the
            // hull.
            var item = ParametersManager.Instance.GetHullUnlockByLevel (level);
            if (item == -1)
            {
                item = ParametersManager.Instance.GetCannonUnlockByLevel (level);
                if (item == -1)
                {
                    item = ParametersManager.Instance.GetMuzzleUnlockByLevel (level);
                    if (item == -1)
                    {
                        item = ParametersManager.Instance.GetChamberUnlockByLevel (level);
                        if (item == -1)
                        {
                            var pwpLevel = 0;
                            // The powerup lookup also returns the powerup's level through the ref
                            // argument, which goes into the path: powerup 3 at level 2 loads
                            // "Powerups/003.002".
                            item = ParametersManager.Instance.GetPowerupUnlockByLevel (level, ref pwpLevel);
                            if (item == -1)
                            {
                                hasItemToShow = false;
                            }
                            else
                            {
                                path = string.Format ("Powerups/{0:D3}.{1:D3}", item, pwpLevel);
                            }
                        }
                        else
                        {
                            path = string.Format ("Chambers/{0:D3}", item);
                        }
                    }
                    else
                    {
                        path = string.Format ("Muzzles/{0:D3}", item);
                    }
                }
                else
                {
                    path = string.Format (CannonSpritePath, item);
                }
            }
            else
            {
                path = string.Format (HullSpritePath, item);
            }
            // With no item, the icon texture is left unchanged and the no-unlock panel is shown
            // instead.
            if (hasItemToShow)
            {
                _unlockItemIcon.mainTexture = Resources.Load<Texture2D> (path);
            }
            _specialUnlockRoot.SetActive (false);
            _resourcesRoot.SetActive (true);
            _UnlockItemRoot.SetActive (hasItemToShow);
            _noUnlockItemRoot.SetActive (!hasItemToShow);
            // Money and gem rewards are shown for every level except 2, even when nothing unlocks.
            _money.text = ParametersManager.Instance.GetLevelUpMoney (level).ToString ();
            _gems.text = ParametersManager.Instance.GetLevelUpGems (level).ToString ();
        }
    }
}
