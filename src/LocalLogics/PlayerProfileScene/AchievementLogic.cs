/*
 * Lists the player's achievements and handles reward claims. UpdateVisuals creates one
 * AchievementVisualItem per entry in the profile's achievement array on its first call, using the
 * array index as the id, and re-initializes every item on each call. A get-reward press locks the
 * UI, shows a loading indicator and asks the server for that achievement's reward. A successful
 * response replaces the profile, refreshes the list and raises OnRewardsUpdated with the reward's
 * currency. HasRewards uses the same progress test as the items to tell whether any tier can be
 * claimed.
 */
using System;
using System.Collections.Generic;
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.Network;
using LeopotamGroup.Notifications;
using LeopotamGroup.Serialization;
using UnityEngine;

namespace Client.LocalLogics.PlayerProfileScene
{
    /// <summary>
    /// Visual support for AchievementVisualItem.
    /// </summary>
    sealed class AchievementLogic : MonoBehaviour
    {
        /// <summary>
        /// Starts with an empty delegate so it can be raised without a null check.
        /// </summary>
        public event Action<PurchaseCurrencyType> OnRewardsUpdated = delegate { };

        [SerializeField]
        UIGrid _itemsRoot;

        [SerializeField]
        AchievementVisualItem _itemPrefab;

        /// <summary>
        /// Item count is fixed by the first UpdateVisuals; the capacity is only an initial size.
        /// </summary>
        readonly List<AchievementVisualItem> _items = new List<AchievementVisualItem>(10);

        /// <summary>
        /// Start event.
        /// </summary>
        void Start()
        {
        }

        /// <summary>
        /// Update items visuals.
        /// </summary>
        public void UpdateVisuals()
        {
            // Items are built only once; later calls reuse them and just re-initialize.
            if (_items.Count == 0)
            {
                Transform cachedTransform = _itemsRoot.transform;

                AchievementVisualItem item;

                for (int i = 0, imax = UnitySingleton<PlayerManager>.Instance.Session.Profile.Achievements.Length; i < imax; i++)
                {
                    item = Instantiate(_itemPrefab);
                    // Passing false keeps the prefab's local position, rotation and scale under
                    // the grid.
                    item.transform.SetParent(cachedTransform, false);

                    item.OnGetRewardPressed += OnItemGetRewardPressed;

                    _items.Add(item);
                }

                // The grid is laid out only after creation, since later refreshes do not add or
                // remove rows.
                _itemsRoot.Reposition();
            }

            for (int i = 0, imax = _items.Count; i < imax; i++)
            {
                // The array index is the achievement id and the stored value is its tier.
                _items[i].Init(i, UnitySingleton<PlayerManager>.Instance.Session.Profile.Achievements[i]);
            }
        }

        /// <summary>
        /// Process achievement reward pressed.
        /// </summary>
        /// <param name="item">Visual item.</param>
        void OnItemGetRewardPressed(AchievementVisualItem item)
        {
            Globals.IsUILocked = true;

            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            UnitySingleton<NetworkManager>.Instance.GetAchievementReward(
                item.ID,
                delegate(string err, string data)
                    {
                        // The lock and loading indicator are cleared on every response, including
                        // errors.
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);

                        if (err == null && data != null)
                        {
                            try
                            {
                                UnitySingleton<PlayerManager>.Instance.Session.Profile = data.Deserialize<PlayerProfile>();
                            }
                            catch
                            {
                                // A parse failure leaves the profile null, so the refresh and
                                // event below are skipped.
                                UnitySingleton<PlayerManager>.Instance.Session.Profile = null;
                            }

                            if (UnitySingleton<PlayerManager>.Instance.Session.Profile != null)
                            {
                                UpdateVisuals();
                                // Reward type 1 maps to hard currency and any other type to soft.
                                OnRewardsUpdated(UnitySingleton<ParametersManager>.Instance.GetAchievementRewardType(item.ID) == 1 ? PurchaseCurrencyType.Hard : PurchaseCurrencyType.Soft);
                            }
                        }
                    });
        }

        /// <summary>
        /// True when any achievement has a null progress text, meaning its current tier's
        /// requirement is met. Completed achievements return text, so they never count.
        /// </summary>
        public bool HasRewards()
        {
            for (int i = 0, imax = UnitySingleton<PlayerManager>.Instance.Session.Profile.Achievements.Length; i < imax; i++)
            {
                if (AchievementVisualItem.GetProgressText(i, UnitySingleton<PlayerManager>.Instance.Session.Profile.Achievements[i]) == null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
