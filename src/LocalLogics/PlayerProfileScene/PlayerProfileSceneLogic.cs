/*
 * Runs the player's port screen. On start it checks the connection, caches its sibling components,
 * hooks shop, barrel and achievement events, plays the fade and tutorial steps, and holds
 * Globals.IsUILocked while the camera intro plays. Menu panels are picked by integer index through
 * MenuSelector: 0 profile, 1 options, 2 shop, 3 leaderboard, 4 rate prompt and 6 achievements.
 * Opening any of these except the profile also turns on the blurred background. Each shop purchase
 * runs one chain: lock the UI and show the loader, upload the ship with
 * ValidateShipConfigAfterShop, call PurchaseItem, replace the session profile with the server's
 * JSON, refresh, unlock, then run the shop's callback. The session profile and the global UI lock
 * are shared by all handlers, and each public handler does nothing while the lock is set.
 */
using UnityEngine;
using System.Collections;
using System;
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using LeopotamGroup.NguiExtensions;
using LeopotamGroup.FX;
using LeopotamGroup.Mobile;
using LeopotamGroup.Tutorials;
using LeopotamGroup.Notifications;
using LeopotamGroup.Analytics;

namespace Client.LocalLogics.PlayerProfileScene
{
    /// <summary>
    /// Logic of PlayerProfileScene.
    /// </summary>
    [RequireComponent(typeof(BarrelLogic))]
    [RequireComponent(typeof(ShopLogic))]
    [RequireComponent(typeof(RumLogic))]
    [RequireComponent(typeof(MenuSelector))]
    [RequireComponent(typeof(PortPlayerShipLogic))]
    [RequireComponent(typeof(AchievementLogic))]
    internal sealed class PlayerProfileSceneLogic : MonoBehaviour
    {
        /// <summary>
        /// Header labels and slider filled by UpdateVisuals from the session profile.
        /// </summary>
        public UILabel PlayerName;

        public UILabel Level;

        public UILabel Exp;

        public UISlider ExpSlider;

        public UILabel Money;

        public UILabel Gems;

        /// <summary>
        /// These four objects are switched together by ShowBluredBackground: the 3D camera and
        /// Environment are on for the profile view, and BluredBackground and CameraShopPreview are
        /// on while an overlay panel is open.
        /// </summary>
        public Camera Camera3D;

        public GameObject CameraShopPreview;

        public GameObject BluredBackground;

        public GameObject Environment;

        [SerializeField]
        GameObject _achievementIcon = default(GameObject);

		[SerializeField]
		GameObject _topStatusPanel = default(GameObject);

        /// <summary>
        /// Component references are cached in Start, not Awake, and only when a connection exists.
        /// PortOptionsLogic and LeaderBoardLogic are not among the RequireComponent types above.
        /// </summary>
        MenuSelector _menuSelector;

        ShopLogic _shopLogic;

        PortPlayerShipLogic _playerShipLogic;

        PortOptionsLogic _optionsLogic;

        LeaderBoardLogic _lbLogic;

        AchievementLogic _achievementLogic;

        RumLogic _rumLogic;

        BarrelLogic _barrelLogic;

        #region MonoBehaviour

        /// <summary>
        /// Returning players whose session says the tutorial is passed get every tutorial bit set
        /// here. This runs before Start, so the mask checks in Start and OnShopPressed then pass.
        /// </summary>
        void Awake()
        {
            if (UnitySingleton<PlayerManager>.Instance.Session.IsTutorialPassed)
            {
                UnitySingleton<TutorialManager>.Instance.SetAll(true);
            }
        }

        void OnEnable()
        {
            // A closed connection sends the player back to MainMenu, but only while the shop is in
            // online mode.
            UnitySingleton<NetworkManager>.Instance.OnConnectionClosed += OnConnectionClosed;
        }

        void OnDisable()
        {
            // IsInstanceCreated is checked first so that unsubscribing does not go through
            // Instance when no NetworkManager exists.
            if (UnitySingleton<NetworkManager>.IsInstanceCreated())
            {
                UnitySingleton<NetworkManager>.Instance.OnConnectionClosed -= OnConnectionClosed;
            }
        }

        IEnumerator Start()
        {
            // The coroutine leaves at once through RedirectToLogin when there is no connection,
            // before any component is cached or any event is hooked.
            UnitySingleton<ScreenManager>.Instance.Validate();
            if (!UnitySingleton<NetworkManager>.Instance.IsConnected)
            {
                RedirectToLogin();
                yield break;
            }

            _menuSelector = GetComponent<MenuSelector>();
            _shopLogic = GetComponent<ShopLogic>();
            _playerShipLogic = GetComponent<PortPlayerShipLogic>();
            _optionsLogic = GetComponent<PortOptionsLogic>();
            _lbLogic = GetComponent<LeaderBoardLogic>();
            _achievementLogic = GetComponent<AchievementLogic>();
            _rumLogic = GetComponent<RumLogic>();
            _barrelLogic = GetComponent<BarrelLogic>();

            // The shop's purchase events route here, and each handler gets a callback that it
            // always invokes, whether the purchase succeeds or fails.
            _shopLogic.OnHullBuyEvent += OnShopHullBuy;
            _shopLogic.OnSailBuyWithMoneyEvent += OnShopSailBuyWithMoney;
            _shopLogic.OnCannonBuyEvent += OnShopCannonBuy;
            _shopLogic.OnMuzzleBuyEvent += OnShopMuzzleBuy;
            _shopLogic.OnChamberBuyEvent += OnShopChamberBuy;
            _shopLogic.OnPowerupBuyEvent += OnShopPowerupBuy;
            _shopLogic.OnStatesUpdateEvent += UpdateVisuals;
            _barrelLogic.OnAnimationEnd += UpdateVisuals;
            _achievementLogic.OnRewardsUpdated += OnAchievementRewardsUpdated;
            ShowBluredBackground(false);
            // Index -1 is passed before any real panel index. When the tutorial check below fails,
            // no later line in Start picks a panel.
            _menuSelector.ShowItem(-1);
			ShowStatusPanel(false);
            _shopLogic.SetOnlineMode(true, null);
            // Fallbacks keep UpdateVisuals and the ship respawn from reading a null name or ship
            // config.
            if (UnitySingleton<PlayerManager>.Instance.Session.PlayerFriendlyName == null)
            {
                UnitySingleton<PlayerManager>.Instance.Session.PlayerFriendlyName = "My long social name";
            }
            if (UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship == null)
            {
                UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship = new ShipConfig();
            }
            // Arriving from MainMenu skips this fade. From any other screen, the view snaps to
            // full black and fades in over half a second.
            if (UnitySingleton<ScreenManager>.Instance.PreviousName != "MainMenu")
            {
                UnitySingleton<FadeManager>.Instance.SetFade(1f, false);
                UnitySingleton<FadeManager>.Instance.StartFadeTo(0, 0.5f, null);
            }
            UpdateVisuals();
            _playerShipLogic.Respawn();

            UnitySingleton<GoogleAnalyticsManager>.Instance.TrackScreen();

            // When the mask check fails, the next tutorial bit is raised and the menu choice
            // further down is skipped.
            bool tutorialCompleted = UnitySingleton<TutorialManager>.Instance.ValidateMask(TutorialMask.Bit00 | TutorialMask.Bit01);
            if (!tutorialCompleted)
            {
                UnitySingleton<TutorialManager>.Instance.RaiseNextBit();
            }
            Animator camAnimator = Camera.main.GetComponent<Animator>(); // block UI while camera is animating
            // The lock is set again every frame until layer 0 of the main camera's animator
            // reaches normalizedTime 1. For example, 0.4 keeps the UI locked, and 1.0 releases it
            // on that frame.
            while (camAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                Globals.IsUILocked = true;
                yield return null;
            }
            Globals.IsUILocked = false;
            if (tutorialCompleted)
            {
                // The rate prompt appears once RatedDays has reached PlayerManager.RateDays and
                // the player has not chosen never. Otherwise the profile panel opens.
                if (!UnitySingleton<PlayerManager>.Instance.Settings.IsNeverRateAgain && UnitySingleton<PlayerManager>.Instance.Settings.RatedDays >= PlayerManager.RateDays)
                {
                    ShowBluredBackground(true);
                    _menuSelector.ShowItem(4); // rate notification
                }
                else
                {
                    _menuSelector.ShowItem(0);
                }
            }
			ShowStatusPanel(true);
        }

		void ShowStatusPanel(bool state)
		{
			_topStatusPanel.SetActive(state);
		}

        void OnAchievementRewardsUpdated(PurchaseCurrencyType currency)
        {
            // Gems get the gem purchase sound, and any other currency gets the money sound. Both
            // play on the first FX channel.
            UnitySingleton<SoundManager>.Instance.PlayFX(currency == PurchaseCurrencyType.Gems ? _shopLogic.GemPurchaseFX : _shopLogic.MoneyPurchaseFX, SoundFXChannel.First);
            UpdateVisuals();
        }

        void OnShopHullBuy(PurchaseCurrencyType currencyType, Action cb)
        {
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            // The ship upload comes first. The tier index is read inside the callback, so it comes
            // from the server's profile when that upload succeeded.
            ValidateShipConfigAfterShop(delegate
            {
                if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
                {
                    cb();
                    return;
                }
                UnitySingleton<NetworkManager>.Instance.PurchaseItem(PurchaseItemType.Hull, UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedHulls + 1, currencyType, delegate (string err, string data)
                {
                    // On error the profile is left unchanged. The lock and loader are cleared and
                    // cb still runs so the shop can continue.
                    if (err != null)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        cb();
                        return;
                    }
                    // The server's returned profile replaces the local one whole, and
                    // UpdateVisuals then shows its money, gems and level.
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);
                    UpdateVisuals();
                    Globals.IsUILocked = false;
                    UnitySingleton<LoadingIndicator>.Instance.Show(false);
                    UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Shop purchases", "Hull", currencyType.ToString(), "1");
                    cb();
                });
            });
        }

        /// <summary>
        /// Same chain as the hull purchase, except that the sail is chosen by the shop's sailID and
        /// is always paid with money.
        /// </summary>
        void OnShopSailBuyWithMoney(int sailID, Action cb)
        {
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            ValidateShipConfigAfterShop(delegate
            {
                if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
                {
                    cb();
                    return;
                }
                UnitySingleton<NetworkManager>.Instance.PurchaseItem(PurchaseItemType.Sail, sailID, PurchaseCurrencyType.Money, delegate (string err, string data)
                {
                    if (err != null)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        cb();
                        return;
                    }
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);

                    UpdateVisuals();
                    Globals.IsUILocked = false;
                    UnitySingleton<LoadingIndicator>.Instance.Show(false);
                    UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Shop purchases", "Sail", PurchaseCurrencyType.Money.ToString(), "1");
                    cb();
                });
            });
        }

        /// <summary>
        /// Same chain as the hull purchase. The index AllowedCannons + 1 requests the next cannon
        /// tier.
        /// </summary>
        void OnShopCannonBuy(PurchaseCurrencyType currencyType, Action cb)
        {
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            ValidateShipConfigAfterShop(delegate
            {
                if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
                {
                    cb();
                    return;
                }
                UnitySingleton<NetworkManager>.Instance.PurchaseItem(PurchaseItemType.Cannon, UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedCannons + 1, currencyType, delegate (string err, string data)
                {
                    if (err != null)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        cb();
                        return;
                    }
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);

                    UpdateVisuals();
                    Globals.IsUILocked = false;
                    UnitySingleton<LoadingIndicator>.Instance.Show(false);
                    UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Shop purchases", "Cannon", currencyType.ToString(), "1");
                    cb();
                });
            });
        }

        /// <summary>
        /// Same chain, but the index sent is the MuzzleID currently set on the ship, not a
        /// next-tier number.
        /// </summary>
        void OnShopMuzzleBuy(PurchaseCurrencyType currencyType, Action cb)
        {
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            ValidateShipConfigAfterShop(delegate
            {
                if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
                {
                    cb();
                    return;
                }
                UnitySingleton<NetworkManager>.Instance.PurchaseItem(PurchaseItemType.CannonMuzzle, UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship.MuzzleID, currencyType, delegate (string err, string data)
                {
                    if (err != null)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        cb();
                        return;
                    }
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);

                    UpdateVisuals();
                    Globals.IsUILocked = false;
                    UnitySingleton<LoadingIndicator>.Instance.Show(false);
                    UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Shop purchases", "Muzzle", currencyType.ToString(), "1");
                    cb();
                });
            });
        }

        /// <summary>
        /// Same chain, sending the ChamberID currently set on the ship.
        /// </summary>
        void OnShopChamberBuy(PurchaseCurrencyType currencyType, Action cb)
        {
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            ValidateShipConfigAfterShop(delegate
            {
                if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
                {
                    cb();
                    return;
                }
                UnitySingleton<NetworkManager>.Instance.PurchaseItem(PurchaseItemType.CannonChamber, UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship.ChamberID, currencyType, delegate (string err, string data)
                {
                    if (err != null)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        cb();
                        return;
                    }
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);

                    UpdateVisuals();
                    Globals.IsUILocked = false;
                    UnitySingleton<LoadingIndicator>.Instance.Show(false);
                    UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Shop purchases", "Chamber", currencyType.ToString(), "1");
                    cb();
                });
            });
        }

        /// <summary>
        /// Same chain, with the powerup id passed through from the shop. The id is also added to
        /// the analytics label, for example Powerup-2.
        /// </summary>
        void OnShopPowerupBuy(PurchaseCurrencyType currencyType, int id, Action cb)
        {
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            ValidateShipConfigAfterShop(delegate
            {
                if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
                {
                    cb();
                    return;
                }
                UnitySingleton<NetworkManager>.Instance.PurchaseItem(PurchaseItemType.Powerup, id, currencyType, delegate (string err, string data)
                {
                    if (err != null)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        cb();
                        return;
                    }
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);

                    UpdateVisuals();
                    Globals.IsUILocked = false;
                    UnitySingleton<LoadingIndicator>.Instance.Show(false);
                    // The analytics label joins the powerup id, so each powerup is counted
                    // separately.
                    UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Shop purchases", "Powerup-" + id, currencyType.ToString(), "1");
                    cb();
                });
            });
        }

        /// <summary>
        /// Also runs after shop state changes and after barrel animations end. The profile fields
        /// are skipped while the profile is null, but the rum visuals are refreshed either way.
        /// </summary>
        void UpdateVisuals()
        {
            if (UnitySingleton<PlayerManager>.Instance.Session.Profile != null)
            {
                PlayerName.text = UILocalize2.FixRtl(UnitySingleton<PlayerManager>.Instance.Session.PlayerFriendlyName, true);
                int lvl = UnitySingleton<PlayerManager>.Instance.Session.Profile.Level;
                // The experience bar spans from this level's threshold to the next one's.
                int minExp = UnitySingleton<ParametersManager>.Instance.GetExpByLevel(lvl);
                int maxExp = UnitySingleton<ParametersManager>.Instance.GetExpByLevel(lvl + 1);
                Level.text = lvl.ToString();
                // Worked example: at level 3 with thresholds 200 and 500 and Exp 350, the value is
                // (350-200)/(500-200), which is 0.5. The cast makes the numerator a float, so the
                // division is not integer division.
                ExpSlider.value = (float)(UnitySingleton<PlayerManager>.Instance.Session.Profile.Exp - minExp) / (maxExp - minExp);
                // The label shows current experience over the next level's threshold, not over the
                // span, with both numbers in short form.
                Exp.text = string.Format("{0}/{1}", UnitySingleton<PlayerManager>.Instance.Session.Profile.Exp.PackNumberToShortString(), maxExp.PackNumberToShortString());
                Money.text = UnitySingleton<PlayerManager>.Instance.Session.Profile.Money.PackNumberToShortString();
                Gems.text = UnitySingleton<PlayerManager>.Instance.Session.Profile.Gems.PackNumberToShortString();

                _achievementIcon.SetActive(_achievementLogic.HasRewards());
            }
            _rumLogic.UpdateVisuals();
        }

        void OnConnectionClosed(string reason)
        {
            // The reason string is ignored. Outside online mode a dropped connection leaves the
            // screen as it is.
            if (_shopLogic.IsOnline)
            {
                RedirectToLogin();
            }
        }

        /// <summary>
        /// Navigates to MainMenu, not to any separate login screen. It clears the loader and the UI
        /// lock first, so no panel is left blocked.
        /// </summary>
        void RedirectToLogin()
        {
            // Each singleton is used only after IsInstanceCreated confirms it exists.
            if (UnitySingleton<LoadingIndicator>.IsInstanceCreated())
            {
                UnitySingleton<LoadingIndicator>.Instance.Show(false);
            }
            Globals.IsUILocked = false;
            if (UnitySingleton<ScreenManager>.IsInstanceCreated())
            {
                UnitySingleton<ScreenManager>.Instance.NavigateTo("MainMenu", false);
            }
        }

        /// <summary>
        /// true means an overlay panel is open: the 3D scene is hidden and the preview camera
        /// object is shown. false restores the port view.
        /// </summary>
        void ShowBluredBackground(bool state)
        {
            Environment.SetActive(!state);
            BluredBackground.SetActive(state);
            Camera3D.enabled = !state;
            CameraShopPreview.SetActive(state);
        }

        /// <summary>
        /// Prunes ship parts the profile no longer allows, uploads the ship and then runs cb. When
        /// the profile is null it redirects instead and cb never runs.
        /// </summary>
        void ValidateShipConfigAfterShop(Action cb)
        {
            if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
            {
                RedirectToLogin();
                return;
            }
            PlayerProfile profile = UnitySingleton<PlayerManager>.Instance.Session.Profile;
            // Worked example: with AllowedHulls 2, a HullID of 3 becomes -1. A HullID equal to
            // AllowedHulls is kept.
            if (profile.Ship.HullID > profile.AllowedHulls)
            {
                profile.Ship.HullID = -1;
            }
            // Sails are checked by membership in AllowedSails, not by comparing a tier number.
            if (Array.IndexOf(profile.AllowedSails, profile.Ship.SailID) == -1)
            {
                profile.Ship.SailID = -1;
            }
            if (profile.Ship.CannonID > profile.AllowedCannons)
            {
                profile.Ship.CannonID = -1;
            }
            // The ship is changed in place on the session profile before the upload, so the local
            // copy is already pruned if the upload fails.
            UnitySingleton<NetworkManager>.Instance.SetShipConfig(profile.Ship, delegate (string err, string data)
            {
                // The profile is replaced before cb runs, so cb and anything it calls see the
                // server's copy. A failed upload keeps the profile held.
                if (err == null)
                {
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);
                }
                cb();
            });
        }
        #endregion

        #region Public
        /// <summary>
        /// Whether to go to Matching or MainMenu is decided only when the fade to black finishes,
        /// so a connection lost during the fade still leads to MainMenu.
        /// </summary>
        public void OnFightPressed()
        {
            if (!Globals.IsUILocked)
            {
                UnitySingleton<FadeManager>.Instance.StartFadeTo(1, 0.5f, delegate (object d)
                {
                    UnitySingleton<ScreenManager>.Instance.NavigateTo(UnitySingleton<NetworkManager>.Instance.IsConnected ? "Matching" : "MainMenu", false);
                });
            }
        }

        /// <summary>
        /// Always goes to TutorialBattle after the fade, whatever the connection state.
        /// </summary>
        public void OnTutorialFightPressed()
        {
            if (!Globals.IsUILocked)
            {
                UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Tutorial", "Stage 1 passed");
                UnitySingleton<FadeManager>.Instance.StartFadeTo(1, 0.5f, delegate (object d)
                {
                    UnitySingleton<ScreenManager>.Instance.NavigateTo("TutorialBattle", false);
                });
            }
        }

        /// <summary>
        /// The options panel is refreshed after it is selected, so it shows the current settings.
        /// </summary>
        public void OnOptionsPressed()
        {
            if (!Globals.IsUILocked)
            {
                ShowBluredBackground(true);
                int itemID = 1; // options
                _menuSelector.ShowItem(itemID);
                _optionsLogic.UpdateVisuals();
            }
        }

        public void OnShopPressed()
        {
            if (!Globals.IsUILocked)
            {
                // Presses are ignored until tutorial bit 01 is set.
                if (!UnitySingleton<TutorialManager>.Instance.ValidateMask(TutorialMask.Bit01))
                {
                    return;
                }
                // The first shop visit raises the next tutorial bit and reports the tutorial as
                // passed to the server. The UI stays locked until the server replies.
                if (!UnitySingleton<TutorialManager>.Instance.ValidateMask(TutorialMask.Bit02))
                {
                    UnitySingleton<TutorialManager>.Instance.RaiseNextBit(); // 1st shop
                    Globals.IsUILocked = true;
                    UnitySingleton<LoadingIndicator>.Instance.Show(true);
                    UnitySingleton<NetworkManager>.Instance.SetTutorialPassed(delegate (string err, string data)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        // The profile is marked as having passed the tutorial only on success, but
                        // the shop opens in either case.
                        if (err == null)
                        {
                            UnitySingleton<PlayerManager>.Instance.Session.Profile.IsTutorialPassed = true;
                            UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Tutorial", "Stage 6 passed");
                        }
                        OnShopPressedStage2();
                    });
                    return;
                }
                OnShopPressedStage2();
            }
        }

        /// <summary>
        /// There is no lock check here because both callers have already checked the lock, or
        /// cleared it in the server callback.
        /// </summary>
        void OnShopPressedStage2()
        {
            ShowBluredBackground(true);
            int itemID = 2; // shop
            _menuSelector.ShowItem(itemID);
            _shopLogic.Open();
            UnitySingleton<GoogleAnalyticsManager>.Instance.TrackScreen("Shop");
        }

        /// <summary>
        /// The shop is switched back to online mode before it closes. Its callback closes the shop,
        /// then either redirects when the connection is gone or uploads the pruned ship before
        /// returning to the profile.
        /// </summary>
        public void OnShopClosePressed()
        {
            if (!Globals.IsUILocked)
            {
                _shopLogic.SetOnlineMode(true, delegate
                {
                    _shopLogic.Close();
                    if (!UnitySingleton<NetworkManager>.Instance.IsConnected)
                    {
                        RedirectToLogin();
                        return;
                    }
                    ValidateShipConfigAfterShop(delegate
                    {
                        ShowBluredBackground(false);
                        int itemID = 0; // profile
                        _menuSelector.ShowItem(itemID);
                        // This uses Unity's object truth test, so Respawn is skipped once the ship
                        // component has been destroyed.
                        if (_playerShipLogic)
                        {
                            _playerShipLogic.Respawn();
                        }
                    });
                    return;
                });
            }
        }

        /// <summary>
        /// Preferences are saved before the panel closes. The rum visuals are refreshed because
        /// they may show those preferences.
        /// </summary>
        public void OnOptionClosePressed()
        {
            if (!Globals.IsUILocked)
            {
                UnitySingleton<PlayerManager>.Instance.SavePreferences();
                _rumLogic.UpdateVisuals();
                ShowBluredBackground(false);
                int itemID = 0; // profile
                _menuSelector.ShowItem(itemID);
            }
        }

        /// <summary>
        /// Back on the profile disconnects with reason "logout". Back on panels 1 to 3 runs their
        /// close handlers. Back on the rate prompt (4) or on achievements (6) does nothing.
        /// </summary>
        public void OnBackPressed()
        {
            if (!Globals.IsUILocked)
            {
                switch (_menuSelector.CurrentItem)
                {
                    case 0:
                        UnitySingleton<NetworkManager>.Instance.Disconnect("logout");
                        break;
                    case 1:
                        OnOptionClosePressed();
                        break;
                    case 2:
                        OnShopClosePressed();
                        break;
                    case 3:
                        OnLeaderBoardClosePressed();
                        break;
                }
            }
        }

        public void OnLeaderBoardPressed()
        {
            if (!Globals.IsUILocked)
            {
                ShowBluredBackground(true);
                int itemID = 3; // LeaderBoard
                _menuSelector.ShowItem(itemID);
                _lbLogic.UpdateVisuals();
            }
        }

        public void OnLeaderBoardClosePressed()
        {
            if (!Globals.IsUILocked)
            {
                ShowBluredBackground(false);
                int itemID = 0; // profile
                _menuSelector.ShowItem(itemID);
            }
        }

        /// <summary>
        /// Sets IsNeverRateAgain and resets the day count, saves the preferences, and then opens
        /// the platform rating.
        /// </summary>
        public void OnAppRateOKPressed()
        {
            if (!Globals.IsUILocked)
            {
                UnitySingleton<PlayerManager>.Instance.Settings.IsNeverRateAgain = true;
                UnitySingleton<PlayerManager>.Instance.Settings.RatedDays = 0;
                UnitySingleton<PlayerManager>.Instance.SavePreferences();
                ShowBluredBackground(false);
                int itemID = 0; // profile
                _menuSelector.ShowItem(itemID);

                UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("RateApp", "Success");
                UnitySingleton<AppRater>.Instance.Rate();
            }
        }

        /// <summary>
        /// Resets the three rate counters to zero, so the prompt comes back once RatedDays reaches
        /// PlayerManager.RateDays again. IsNeverRateAgain is left as it was.
        /// </summary>
        public void OnAppRateLaterPressed()
        {
            if (!Globals.IsUILocked)
            {
                UnitySingleton<PlayerManager>.Instance.Settings.RatedDays = 0;
                UnitySingleton<PlayerManager>.Instance.Settings.LastRatedDay = 0;
                UnitySingleton<PlayerManager>.Instance.Settings.RatedLastDayAttempts = 0;
                UnitySingleton<PlayerManager>.Instance.SavePreferences();
                ShowBluredBackground(false);
                int itemID = 0; // profile
                _menuSelector.ShowItem(itemID);

                UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("RateApp", "Later");
            }
        }

        /// <summary>
        /// Writes the same settings as the OK button but never opens the rating page.
        /// </summary>
        public void OnAppRateNeverPressed()
        {
            if (!Globals.IsUILocked)
            {
                UnitySingleton<PlayerManager>.Instance.Settings.IsNeverRateAgain = true;
                UnitySingleton<PlayerManager>.Instance.Settings.RatedDays = 0;
                UnitySingleton<PlayerManager>.Instance.SavePreferences();
                ShowBluredBackground(false);
                int itemID = 0; // profile
                _menuSelector.ShowItem(itemID);

                UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("RateApp", "Never");
            }
        }

        /// <summary>
        /// Achievements are panel index 6. The close handler goes back to the profile, index 0.
        /// </summary>
        public void OnAchievementPressed()
        {
            if (!Globals.IsUILocked)
            {
                ShowBluredBackground(true);
                int itemID = 6; // achievements
                _menuSelector.ShowItem(itemID);
                _achievementLogic.UpdateVisuals();
            }
        }

        public void OnAchievementClosed()
        {
            if (!Globals.IsUILocked)
            {
                ShowBluredBackground(false);
                int itemID = 0; // profile
                _menuSelector.ShowItem(itemID);
            }
        }
        #endregion
    }
}
