namespace Client.LocalLogics.PlayerProfileScene
{
    using Client.Common;
    using LeopotamGroup.Common;
    using LeopotamGroup.NguiExtensions;
    using System;
    using UnityEngine;

    /// <summary>
    /// One shop row for a powerup: its icon and level for the player's level, or the level it
    /// needs, and the prices to buy it with money or gems.
    /// </summary>
    internal sealed class ShopPowerupVisualItem : MonoBehaviour
    {
        private const string LevelName = "shop.powerup-level";
        private const string RequirementName = "shop.powerup-requires";

        /// <summary>
        /// The powerup id, then its level, each padded to three digits: "Powerups/002.001".
        /// </summary>
        public const string IconPath = "Powerups/{0:D3}.{1:D3}";

        public UITexture Icon;
        public UILabel Level;
        public UILabel Requirement;
        public UIButton BuyWithMoneyBtn;
        public UIButton BuyWithGemsBtn;
        /// <summary>
        /// Raised with the row's powerup id. The empty default handlers need no null check.
        /// </summary>
        public event Action<int> OnBuyWithMoneyPressed = id => { };
        public event Action<int> OnBuyWithGemsPressed = id => { };

        private int _id;

        /// <summary>
        /// The icon of a powerup at one of its levels.
        /// </summary>
        public static Texture2D GetIcon(int id, int level)
        {
            return Resources.Load<Texture2D>(string.Format(IconPath, id, level));
        }

        private void Awake()
        {
            BuyWithMoneyBtn.onClick.Add(new EventDelegate(OnBuyWithMoney));
            BuyWithGemsBtn.onClick.Add(new EventDelegate(OnBuyWithGems));
        }

        /// <summary>
        /// Shows powerup id as the player of playerLevel gets it. Before its first level the row
        /// shows the level it needs and hides the buy buttons.
        /// </summary>
        public void Init(int id, int playerLevel)
        {
            _id = id;
            int level = UnitySingleton<ParametersManager>.Instance.GetPowerupLevel(id, playerLevel);
            bool locked = level < 0;

            Icon.mainTexture = GetIcon(id, Mathf.Max(level, 0));
            // Levels count from 0 in the tables and from 1 on screen.
            Level.text = locked ? string.Empty : UILocalize2.FixRtl(string.Format(Localization.Get(LevelName), level + 1), false);
            Requirement.text = locked ? UILocalize2.FixRtl(string.Format(Localization.Get(RequirementName), UnitySingleton<ParametersManager>.Instance.GetPowerupMinPlayerLevel(id)), false) : string.Empty;
            BuyWithMoneyBtn.gameObject.SetActive(!locked);
            BuyWithGemsBtn.gameObject.SetActive(!locked);

            if (!locked)
            {
                int[] price = UnitySingleton<ParametersManager>.Instance.GetPowerupPrice(id, level);
                BuyWithMoneyBtn.GetComponentInChildren<UILabel>().text = price[0].PackNumberToShortString();
                BuyWithGemsBtn.GetComponentInChildren<UILabel>().text = price[1].PackNumberToShortString();
            }
        }

        private void OnBuyWithMoney()
        {
            if (!Globals.IsUILocked)
            {
                OnBuyWithMoneyPressed(_id);
            }
        }

        private void OnBuyWithGems()
        {
            if (!Globals.IsUILocked)
            {
                OnBuyWithGemsPressed(_id);
            }
        }
    }
}
