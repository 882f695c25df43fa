/*
 * Fills one shop row for upgrading a cannon part, either the muzzle or the chamber, from its
 * current level. Each Init method reads the current and next-level stats, prices and unlock
 * requirements from the parameters manager and writes them into the labels. It then shows or hides
 * the buy buttons and picks the next-level icon. Button clicks are wired once in Awake and
 * forwarded to the two public events, which listeners use to perform the purchase.
 */
namespace Client.LocalLogics.PlayerProfileScene
{
    using Client.Common;
    using LeopotamGroup.Common;
    using LeopotamGroup.NguiExtensions;
    using System;
    using UnityEngine;

    internal sealed class ShopCannonPartVisualItem : MonoBehaviour
    {
        private const string MuzzleCurrentName = "shop.muzzle-current";
        private const string MuzzleNextName = "shop.muzzle-next";
        private const string ChamberCurrentName = "shop.chamber-current";
        private const string ChamberNextName = "shop.chamber-next";
        private const string MaxLevelName = "shop.max-lvl";

        public UITexture NextItemIcon;
        public UISprite ItemIconBack;
        public UILabel CurrentValue;
        public UILabel UpgradeValue;
        public UIButton BuyWithMoneyBtn;
        public UIButton BuyWithGemsBtn;
        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check.
        /// </summary>
        public event Action OnBuyWithMoneyPressed = () => { };
        public event Action OnBuyWithGemsPressed = () => { };

        private static readonly Color BackLockedColor = Color.gray;

        /// <summary>
        /// Icon resource paths take a level padded to three digits; for example, level 7 loads
        /// Muzzles/007.
        /// </summary>
        public const string MuzzleSpritePath = "Muzzles/{0:D3}";
        public const string ChamberSpritePath = "Chambers/{0:D3}";
        /// <summary>
        /// Highest level for each part. The next level is clamped to it, so a part at this level
        /// shows the max-level text.
        /// </summary>
        public const int MuzzleCount = 11;
        public const int ChamberCount = 11;

        /// <summary>
        /// Привязка обработчиков к кнопкам покупки.
        /// </summary>
        private void Awake()
        {
            BuyWithMoneyBtn.onClick.Add(new EventDelegate(OnBuyWithMoney));
            BuyWithGemsBtn.onClick.Add(new EventDelegate(OnBuyWithGems));
        }

        /// <summary>
        /// Текущий уровень дула.
        /// </summary>
        /// <param name="currentLevel"></param>
        public void InitMuzzle(int currentLevel)
        {
            int currentValue = UnitySingleton<ParametersManager>.Instance.GetMuzzlePower(currentLevel);
            // Example: level 10 gives next level 11 and an upgrade line. Level 11 clamps 12 down
            // to 11, so the max-level text is shown and the buy buttons are hidden.
            int nextLevel = Mathf.Clamp(currentLevel + 1, 0, MuzzleCount);

            // The format puts a sign on every value: 5 becomes +5, -3 stays -3, and 0 becomes +0.
            CurrentValue.text = UILocalize2.FixRtl(string.Format(Localization.Get(MuzzleCurrentName), currentValue.ToString("+#;-#;+0")), false);

            if (nextLevel > currentLevel)
            {
                int upgradeValue = UnitySingleton<ParametersManager>.Instance.GetMuzzlePower(nextLevel);
                UpgradeValue.text = UILocalize2.FixRtl(string.Format(Localization.Get(MuzzleNextName), upgradeValue.ToString("+#;-#;0")), false);
            }
            else
            {
                UpgradeValue.text = UILocalize2.FixRtl(Localization.Get(MaxLevelName), false);
            }

            // Requirement array: element 0 is the player level needed, and element 1 is the cannon
            // index that must be allowed.
            int[] muzzleSpecs = UnitySingleton<ParametersManager>.Instance.GetMuzzleRequires(nextLevel);

            if (muzzleSpecs[0] > UnitySingleton<PlayerManager>.Instance.Session.Profile.Level
                || muzzleSpecs[1] > UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedCannons)
            {
                // When a requirement is unmet, the requirements text replaces the upgrade line,
                // the buttons are hidden, and the icon falls back to level 0 with a gray backing.
                SetRequirements(muzzleSpecs[0], Localization.Get(string.Format("cannon.{0:D3}", muzzleSpecs[1])));
                LockButtons(true);
                nextLevel = 0;
            }
            else
            {
                SetRequirements(0, null);
                LockButtons(nextLevel == currentLevel);
                // Price array: element 0 is the money price and element 1 the gem price. Each
                // button's first child label shows it.
                BuyWithMoneyBtn.GetComponentInChildren<UILabel>().text = UnitySingleton<ParametersManager>.Instance.GetMuzzlePrice(nextLevel)[0].PackNumberToShortString();
                BuyWithGemsBtn.GetComponentInChildren<UILabel>().text = UnitySingleton<ParametersManager>.Instance.GetMuzzlePrice(nextLevel)[1].PackNumberToShortString();
            }

            LockNextIcon(MuzzleSpritePath, nextLevel);
        }

        // Текущий уровень камеры.
        public void InitChamber(int currentLevel)
        {
            float currentValue = UnitySingleton<ParametersManager>.Instance.GetFinalCannonCooldown(currentLevel);
            int nextLevel = Mathf.Clamp(currentLevel + 1, 0, ChamberCount);

            CurrentValue.text = UILocalize2.FixRtl(string.Format(Localization.Get(ChamberCurrentName), currentValue), false);

            if (nextLevel > currentLevel)
            {
                // The upgrade line shows the change in chamber cooldown between the two levels,
                // rounded to one decimal, while the current value uses the final cannon cooldown.
                float upgradeValue = UnitySingleton<ParametersManager>.Instance.GetChamberCooldown(nextLevel) - UnitySingleton<ParametersManager>.Instance.GetChamberCooldown(currentLevel);

                UpgradeValue.text = UILocalize2.FixRtl(string.Format(Localization.Get(ChamberNextName), Math.Round(upgradeValue, 1)), false);
            }
            else
            {
                UpgradeValue.text = UILocalize2.FixRtl(Localization.Get(MaxLevelName), false);
            }

            NextItemIcon.mainTexture = Resources.Load<Texture2D>(string.Format(ChamberSpritePath, nextLevel));
            int[] chamberSpecs = UnitySingleton<ParametersManager>.Instance.GetChamberRequires(nextLevel);

            if (chamberSpecs[0] > UnitySingleton<PlayerManager>.Instance.Session.Profile.Level
                || chamberSpecs[1] > UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedCannons)
            {
                SetRequirements(chamberSpecs[0], Localization.Get(string.Format("cannon.{0:D3}", chamberSpecs[1])));
                LockButtons(true);
                nextLevel = 0;
            }
            else
            {
                SetRequirements(0, null);
                LockButtons(nextLevel == currentLevel);
                BuyWithMoneyBtn.GetComponentInChildren<UILabel>().text = UnitySingleton<ParametersManager>.Instance.GetChamberPrice(nextLevel)[0].PackNumberToShortString();
                BuyWithGemsBtn.GetComponentInChildren<UILabel>().text = UnitySingleton<ParametersManager>.Instance.GetChamberPrice(nextLevel)[1].PackNumberToShortString();
            }

            LockNextIcon(ChamberSpritePath, nextLevel);
        }

        private void LockNextIcon(string iconPath, int level)
        {
            NextItemIcon.mainTexture = Resources.Load<Texture2D>(string.Format(iconPath, level));
            // Level 0 or below marks the icon as locked by tinting its backing gray; any higher
            // level restores white.
            ItemIconBack.color = level <= 0 ? BackLockedColor : Color.white;
        }

        private void SetRequirements(int level, string data)
        {
            // With level 0 nothing is written, so the upgrade line set earlier in Init stays
            // visible.
            if (level > 0)
            {
                UpgradeValue.text = UILocalize2.FixRtl(string.Format(Localization.Get("shop.requirements"), level, data), false);
            }
        }

        private void LockButtons(bool state)
        {
            // True hides both buy buttons; false shows them.
            BuyWithMoneyBtn.gameObject.SetActive(!state);
            BuyWithGemsBtn.gameObject.SetActive(!state);
        }

        // пинать нужно именно это событие, а не локальные методы и события.
        private void OnBuyWithMoney()
        {
            // Clicks are ignored while the global UI lock is set.
            if (!Globals.IsUILocked)
            {
                OnBuyWithMoneyPressed();
            }
        }

        private void OnBuyWithGems()
        {
            if (!Globals.IsUILocked)
            {
                OnBuyWithGemsPressed();
            }
        }
    }
}
