namespace Client.LocalLogics.PlayerProfileScene
{
    using BattleScene;
    using Client.Common;
    using LeopotamGroup.Common;
    using LeopotamGroup.FX;
    using LeopotamGroup.Network;
    using LeopotamGroup.NguiExtensions;
    using LeopotamGroup.Notifications;
    using LeopotamGroup.Serialization;
    using System;
    using UnityEngine;

    /// <summary>
    /// The shop: browses and fits hulls, sails and cannons on the player's ship, shows it under
    /// PreviewRoot, and asks the port to buy parts and powerups. In-app gem packs and rum boosters
    /// are bought from the store and their balance is uploaded to the server.
    /// </summary>
    internal sealed class ShopLogic : MonoBehaviour
    {
        public ShopHullPreview HullView;
        public ShopCannonPreview CannonView;
        public UIButton SailPrev;
        public UIButton SailNext;
        public UILabel SailPrice;
        public UIButton SailBuyBtn;
        public ShopCannonPartVisualItem MuzzleView;
        public ShopCannonPartVisualItem ChamberView;
        public UIButton HullBuyWithMoneyBtn;
        public UIButton HullBuyWithGemsBtn;
        public UIButton CannonBuyWithMoneyBtn;
        public UIButton CannonBuyWithGemsBtn;
        /// <summary>
        /// Row i shows powerup i.
        /// </summary>
        public ShopPowerupVisualItem[] PowerupViews;
        /// <summary>
        /// The shown ship is spawned under this root.
        /// </summary>
        public Transform PreviewRoot;
        /// <summary>
        /// One button for each item of IapManager.GetAllItems, in the same order.
        /// </summary>
        public UIButton[] IapButtons;
        public AudioClip GemPurchaseFX;
        public AudioClip MoneyPurchaseFX;

        /// <summary>
        /// Each buy event comes with the Action that refreshes the shop once the purchase is done.
        /// The empty default handlers need no null check.
        /// </summary>
        public event Action<PurchaseCurrencyType, Action> OnHullBuyEvent = (currency, cb) => { };
        public event Action<PurchaseCurrencyType, Action> OnCannonBuyEvent = (currency, cb) => { };
        public event Action<PurchaseCurrencyType, Action> OnMuzzleBuyEvent = (currency, cb) => { };
        public event Action<PurchaseCurrencyType, Action> OnChamberBuyEvent = (currency, cb) => { };
        public event Action<int, Action> OnSailBuyWithMoneyEvent = (sailID, cb) => { };
        public event Action<PurchaseCurrencyType, int, Action> OnPowerupBuyEvent = (currency, id, cb) => { };
        /// <summary>
        /// Raised when the profile was replaced after an in-app purchase.
        /// </summary>
        public event Action OnStatesUpdateEvent = () => { };

        /// <summary>
        /// While false, a dropped connection does not take the player out of the port.
        /// </summary>
        public bool IsOnline { get; private set; }

        private bool _isOpen;
        private int _hullID;
        private int _sailID;
        private int _cannonID;

        private void Awake()
        {
            Wire(HullView.Prev, delegate { StepHull(-1); });
            Wire(HullView.Next, delegate { StepHull(1); });
            Wire(SailPrev, delegate { StepSail(-1); });
            Wire(SailNext, delegate { StepSail(1); });
            Wire(CannonView.Prev, delegate { StepCannon(-1); });
            Wire(CannonView.Next, delegate { StepCannon(1); });
            Wire(HullBuyWithMoneyBtn, delegate { OnHullBuyEvent(PurchaseCurrencyType.Money, AfterBuy(PurchaseCurrencyType.Money)); });
            Wire(HullBuyWithGemsBtn, delegate { OnHullBuyEvent(PurchaseCurrencyType.Gems, AfterBuy(PurchaseCurrencyType.Gems)); });
            Wire(CannonBuyWithMoneyBtn, delegate { OnCannonBuyEvent(PurchaseCurrencyType.Money, AfterBuy(PurchaseCurrencyType.Money)); });
            Wire(CannonBuyWithGemsBtn, delegate { OnCannonBuyEvent(PurchaseCurrencyType.Gems, AfterBuy(PurchaseCurrencyType.Gems)); });
            Wire(SailBuyBtn, delegate { OnSailBuyWithMoneyEvent(_sailID, AfterBuy(PurchaseCurrencyType.Money)); });
            // The part rows check the UI lock themselves.
            MuzzleView.OnBuyWithMoneyPressed += delegate { OnMuzzleBuyEvent(PurchaseCurrencyType.Money, AfterBuy(PurchaseCurrencyType.Money)); };
            MuzzleView.OnBuyWithGemsPressed += delegate { OnMuzzleBuyEvent(PurchaseCurrencyType.Gems, AfterBuy(PurchaseCurrencyType.Gems)); };
            ChamberView.OnBuyWithMoneyPressed += delegate { OnChamberBuyEvent(PurchaseCurrencyType.Money, AfterBuy(PurchaseCurrencyType.Money)); };
            ChamberView.OnBuyWithGemsPressed += delegate { OnChamberBuyEvent(PurchaseCurrencyType.Gems, AfterBuy(PurchaseCurrencyType.Gems)); };
            foreach (var row in PowerupViews)
            {
                row.OnBuyWithMoneyPressed += id => OnPowerupBuyEvent(PurchaseCurrencyType.Money, id, AfterBuy(PurchaseCurrencyType.Money));
                row.OnBuyWithGemsPressed += id => OnPowerupBuyEvent(PurchaseCurrencyType.Gems, id, AfterBuy(PurchaseCurrencyType.Gems));
            }
            for (int i = 0; i < IapButtons.Length; i++)
            {
                int index = i;
                Wire(IapButtons[i], delegate { OnIapPressed(index); });
            }
        }

        private void OnEnable()
        {
            UnitySingleton<IapManager>.Instance.OnPurchased += OnIapPurchased;
            UnitySingleton<IapManager>.Instance.OnNoPurchases += OnIapFinished;
        }

        private void OnDisable()
        {
            if (UnitySingleton<IapManager>.IsInstanceCreated())
            {
                UnitySingleton<IapManager>.Instance.OnPurchased -= OnIapPurchased;
                UnitySingleton<IapManager>.Instance.OnNoPurchases -= OnIapFinished;
            }
        }

        /// <summary>
        /// Fills the shop from the profile and shows the player's ship.
        /// </summary>
        public void Open()
        {
            ShipConfig ship = UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship;
            _hullID = ship.HullID;
            _sailID = ship.SailID;
            _cannonID = ship.CannonID;
            _isOpen = true;
            Refresh();
        }

        /// <summary>
        /// Removes the shown ship.
        /// </summary>
        public void Close()
        {
            _isOpen = false;
            ClearPreview();
        }

        /// <summary>
        /// Sets IsOnline, then calls onComplete if given.
        /// </summary>
        public void SetOnlineMode(bool state, Action onComplete)
        {
            IsOnline = state;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        private static void Wire(UIButton button, EventDelegate.Callback handler)
        {
            button.onClick.Add(new EventDelegate(delegate
            {
                if (!Globals.IsUILocked)
                {
                    handler();
                }
            }));
        }

        // Hulls and cannons step one past what is owned, so the next one can be seen and bought.
        private void StepHull(int step)
        {
            int last = Mathf.Min(ShipHull.HullCount - 1, UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedHulls + 1);
            _hullID = Mathf.Clamp(_hullID + step, 0, last);
            Refresh();
        }

        private void StepSail(int step)
        {
            _sailID = Mathf.Clamp(_sailID + step, 0, ShipHull.SailCount - 1);
            Refresh();
        }

        private void StepCannon(int step)
        {
            int last = Mathf.Min(ShipCannon.CannonCount - 1, UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedCannons + 1);
            _cannonID = Mathf.Clamp(_cannonID + step, 0, last);
            Refresh();
        }

        /// <summary>
        /// Fits the shown parts on the profile's ship (the port clears what isn't owned before it
        /// uploads the ship), fills every view and spawns the shown ship.
        /// </summary>
        private void Refresh()
        {
            PlayerProfile profile = UnitySingleton<PlayerManager>.Instance.Session.Profile;
            if (!_isOpen || profile == null)
            {
                return;
            }
            ShipConfig ship = profile.Ship;
            ship.HullID = _hullID;
            ship.SailID = _sailID;
            ship.CannonID = _cannonID;

            HullView.Init(_hullID);
            CannonView.Init(_cannonID);
            // The port buys the hull or cannon after the last owned one, so only that one has
            // live buy buttons.
            HullBuyWithMoneyBtn.isEnabled = HullBuyWithGemsBtn.isEnabled = _hullID == profile.AllowedHulls + 1;
            CannonBuyWithMoneyBtn.isEnabled = CannonBuyWithGemsBtn.isEnabled = _cannonID == profile.AllowedCannons + 1;
            SailPrice.text = UnitySingleton<ParametersManager>.Instance.GetSailPrice(_sailID).PackNumberToShortString();
            SailPrev.isEnabled = _sailID > 0;
            SailNext.isEnabled = _sailID < ShipHull.SailCount - 1;
            SailBuyBtn.isEnabled = Array.IndexOf(profile.AllowedSails, _sailID) == -1;
            MuzzleView.InitMuzzle(ship.MuzzleID);
            ChamberView.InitChamber(ship.ChamberID);
            for (int i = 0; i < PowerupViews.Length; i++)
            {
                PowerupViews[i].Init(i, profile.Level);
            }

            ClearPreview();
            ShipHull hull = ShipManager.SpawnShipHull(_hullID, PreviewRoot);
            if (hull != null)
            {
                hull.SetSail(_sailID);
                ShipManager.SpawnShipCannon(_cannonID, 0, hull.Cannon);
            }
        }

        private void ClearPreview()
        {
            foreach (Transform t in PreviewRoot)
            {
                Destroy(t.gameObject);
            }
        }

        /// <summary>
        /// The callback given with a buy event: plays the purchase sound if the currency was
        /// spent, then refreshes the shop.
        /// </summary>
        private Action AfterBuy(PurchaseCurrencyType currency)
        {
            int before = GetBalance(currency);
            return delegate
            {
                if (GetBalance(currency) < before)
                {
                    UnitySingleton<SoundManager>.Instance.PlayFX(currency == PurchaseCurrencyType.Gems ? GemPurchaseFX : MoneyPurchaseFX, SoundFXChannel.First);
                }
                Refresh();
            };
        }

        private static int GetBalance(PurchaseCurrencyType currency)
        {
            PlayerProfile profile = UnitySingleton<PlayerManager>.Instance.Session.Profile;
            if (profile == null)
            {
                return int.MaxValue;
            }
            return currency == PurchaseCurrencyType.Gems ? profile.Gems : profile.Money;
        }

        private void OnIapPressed(int index)
        {
            // Offline while the store answers, so a dropped connection doesn't leave the port.
            SetOnlineMode(false, null);
            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            UnitySingleton<IapManager>.Instance.PurchaseItem(UnitySingleton<IapManager>.Instance.GetAllItems()[index].ItemId);
        }

        /// <summary>
        /// Uploads the store's gem balance, then its rum boosters, as the main menu does at
        /// sign-in. A failed upload keeps the balance in the store for the next sign-in.
        /// </summary>
        private void OnIapPurchased(string itemID, string payload)
        {
            int gems = UnitySingleton<IapManager>.Instance.GetItemAmount(IapManager.IapItems.CurrencyGemID);
            if (gems <= 0)
            {
                UploadRums();
                return;
            }
            UnitySingleton<NetworkManager>.Instance.PurchaseGems(gems, delegate (string err, string data)
            {
                if (err == null)
                {
                    UnitySingleton<IapManager>.Instance.ChangeItemAmount(IapManager.IapItems.CurrencyGemID, -gems);
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);
                }
                UploadRums();
            });
        }

        private void UploadRums()
        {
            int rum2x = UnitySingleton<IapManager>.Instance.GetItemAmount(IapManager.IapItems.CurrencyRum2xID);
            int rum4x = UnitySingleton<IapManager>.Instance.GetItemAmount(IapManager.IapItems.CurrencyRum4xID);
            if (rum2x <= 0 && rum4x <= 0)
            {
                OnIapUploaded();
                return;
            }
            UnitySingleton<NetworkManager>.Instance.PurchaseRums(rum2x > 0, rum4x > 0, delegate (string err, string data)
            {
                if (err == null)
                {
                    if (rum2x > 0)
                    {
                        UnitySingleton<IapManager>.Instance.ChangeItemAmount(IapManager.IapItems.CurrencyRum2xID, -rum2x);
                    }
                    if (rum4x > 0)
                    {
                        UnitySingleton<IapManager>.Instance.ChangeItemAmount(IapManager.IapItems.CurrencyRum4xID, -rum4x);
                    }
                    UnitySingleton<PlayerManager>.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile>(data);
                }
                OnIapUploaded();
            });
        }

        private void OnIapUploaded()
        {
            // The new profile came with the server's ship, so the shown parts are fitted again.
            Refresh();
            OnStatesUpdateEvent();
            OnIapFinished();
        }

        private void OnIapFinished()
        {
            Globals.IsUILocked = false;
            UnitySingleton<LoadingIndicator>.Instance.Show(false);
            SetOnlineMode(true, null);
        }
    }
}
