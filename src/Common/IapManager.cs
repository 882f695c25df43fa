/*
 * Wraps the Soomla store for the game: Start subscribes to the store's static events and
 * initializes it with the nested IapItems catalog, and OnDestruct unsubscribes them. A
 * billing-supported event sets IsAllowed, which PurchaseItem checks before asking the store to
 * buy. Store callbacks become two events: OnPurchased for a completed market purchase, and
 * OnNoPurchases for errors, cancellations, finished restores and rejected requests, some with a
 * localized toast. Catalog helpers read the static arrays of IapItems, and balances go through
 * StoreInventory.
 */
using System;
using System.Collections.Generic;
using LeopotamGroup.Common;
using LeopotamGroup.Notifications;
using LeopotamGroup.NguiExtensions;
using Soomla;
using Soomla.Store;
using UnityEngine;

namespace Client.Common {
    /// <summary>
    /// In-App Purchases init and management.
    /// </summary>
    sealed class IapManager : UnitySingleton<IapManager> {
        #region Public types
        /// <summary>
        /// Receives the purchased item's ID and the payload string that came back with the market
        /// purchase.
        /// </summary>
        public delegate void OnPurchasedHandler(string itemID, string payload);
        #endregion

        #region Public events
        /// <summary>
        /// Both events start with an empty handler, so raising them needs no null check even when
        /// nobody subscribed.
        /// </summary>
        public event OnPurchasedHandler OnPurchased = (itemID, payload) => { };

        public event System.Action OnNoPurchases = () => { };
        #endregion

        #region Internals
        const string BillingNotAllowedMsg = "iap.billing-not-allowed";
        const string TransactionRestoredMsg = "iap.transactions-restored";
        const string PurchaseCancelledMsg = "iap.purchase-cancelled";
        const string StoreErrorMsg = "iap.store-error";
        #endregion

        #region Public properties
        /// <summary>
        /// False from Start until the store reports billing support; PurchaseItem refuses every
        /// request while it is false.
        /// </summary>
        public bool IsAllowed { get; private set; }
        #endregion
    
        #region Inspector
        /// <summary>
        /// Handlers are attached before SoomlaStore.Initialize so billing events raised during
        /// initialization already reach them. DontDestroyOnLoad keeps this instance and its
        /// subscriptions alive across scene loads.
        /// </summary>
        void Start () {
            IsAllowed = false;
            DontDestroyOnLoad (gameObject);
            StoreEvents.OnBillingSupported += OnBillingSupported;
            StoreEvents.OnBillingNotSupported += OnBillingNotSupported;
            StoreEvents.OnMarketPurchase += OnPurchaseCompleted;
            StoreEvents.OnMarketPurchaseCancelled += OnPurchaseCancelled;
            StoreEvents.OnRestoreTransactionsFinished += OnTransactionRestored;
            StoreEvents.OnUnexpectedStoreError += OnStoreError;
            SoomlaStore.Initialize (new IapItems ());
        }

        /// <summary>
        /// Detaches the same six handlers; StoreEvents is static, so without this it would keep
        /// calling methods on a destroyed instance.
        /// </summary>
        protected override void OnDestruct () {
            StoreEvents.OnBillingSupported -= OnBillingSupported;
            StoreEvents.OnBillingNotSupported -= OnBillingNotSupported;
            StoreEvents.OnMarketPurchase -= OnPurchaseCompleted;
            StoreEvents.OnMarketPurchaseCancelled -= OnPurchaseCancelled;
            StoreEvents.OnRestoreTransactionsFinished -= OnTransactionRestored;
            StoreEvents.OnUnexpectedStoreError -= OnStoreError;
        }

        void OnBillingSupported () {
            IsAllowed = true;
        }

        /// <summary>
        /// Only shows the toast; IsAllowed stays false, so later purchase attempts are refused.
        /// </summary>
        void OnBillingNotSupported () {
            ShowBillingNotAllowMessage ();
        }

        void RaiseNoPurchases () {
            OnNoPurchases ();
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The error code is ignored: the user sees one generic localized message and listeners are
        /// told nothing was bought.
        /// </summary>
        void OnStoreError (int storeError) {
            ToastManager.Instance.ShowToast (GetLocalizedMessage (StoreErrorMsg));
            RaiseNoPurchases ();
        }

        void OnPurchaseCompleted (PurchasableVirtualItem purchase, string payload, Dictionary<string, string> data) {
            OnPurchased (purchase.ItemId, payload);
        }
        
        /// <summary>
        /// Cancellation toasts and raises OnNoPurchases, so a caller waiting on PurchaseItem gets
        /// an answer.
        /// </summary>
        void OnPurchaseCancelled (PurchasableVirtualItem purchase) {
            ToastManager.Instance.ShowToast (GetLocalizedMessage (PurchaseCancelledMsg));
            RaiseNoPurchases ();
        }

        /// <summary>
        /// The state flag is ignored; a finished restore is reported the same way as a failed
        /// purchase.
        /// </summary>
        void OnTransactionRestored (bool state) {
            RaiseNoPurchases ();
        }
        #endregion
        
        #region Helpers
        /// <summary>
        /// Looks the token up in the localization table and passes the text through FixRtl before
        /// it is shown.
        /// </summary>
        string GetLocalizedMessage (string msgToken) {
            return Localization.Get (msgToken).FixRtl ();
        }
        
        public void ShowBillingNotAllowMessage () {
            ToastManager.Instance.ShowToast (GetLocalizedMessage (BillingNotAllowedMsg));
        }
        #endregion

        #region Items catalog
        public PurchasableVirtualItem[] GetNonConsumableItems () {
            return IapItems.NonConsumableItems;
        }

        public PurchasableVirtualItem[] GetConsumableItems () {
            return IapItems.ConsumableItems;
        }

        public PurchasableVirtualItem[] GetAllItems () {
            return IapItems.AllItems;
        }

        /// <summary>
        /// Linear ordinal search over AllItems; an unknown or null ID returns null.
        /// </summary>
        public PurchasableVirtualItem GetItem (string itemID) {
            foreach (var purchase in IapItems.AllItems) {
                if (string.CompareOrdinal (purchase.ItemId, itemID) == 0) {
                    return purchase;
                }
            }

            return null;
        }

        public bool IsItemConsumable (PurchasableVirtualItem item) {
            return item != null && IsItemConsumable (item.ItemId);
        }

        /// <summary>
        /// Exact ID match against ConsumableItems; a null ID matches nothing and gives false.
        /// </summary>
        public bool IsItemConsumable (string itemID) {
            return Array.Find (IapItems.ConsumableItems, i => i.ItemId == itemID) != null;
        }

        public bool IsItemNonConsumable (PurchasableVirtualItem item) {
            return item != null && IsItemNonConsumable (item.ItemId);
        }

        /// <summary>
        /// NonConsumableItems is empty, so this returns false for every ID.
        /// </summary>
        public bool IsItemNonConsumable (string itemID) {
            return Array.Find (IapItems.NonConsumableItems, i => i.ItemId == itemID) != null;
        }

        /// <summary>
        /// AllPrices is parallel to AllItems, so the index of the matching ID picks the price:
        /// ItemGemPack3 sits at index 4 and yields 9.99. A null or unknown item gives 0. Adding an
        /// item means extending both arrays in the same order.
        /// </summary>
        public float GetItemPrice (PurchasableVirtualItem item) {
            if (item != null) {
                for (var i = 0; i < IapItems.AllItems.Length; i++) {
                    if (IapItems.AllItems[i].ItemId == item.ItemId) {
                        return IapItems.AllPrices[i];
                    }
                }
            }

            return 0f;
        }

        public int GetItemAmount (PurchasableVirtualItem item) {
            return item != null ? GetItemAmount (item.ItemId) : 0;
        }

        /// <summary>
        /// A null or empty ID returns 0 without calling StoreInventory.
        /// </summary>
        public int GetItemAmount (string itemID) {
            return !string.IsNullOrEmpty (itemID) ? StoreInventory.GetItemBalance (itemID) : 0;
        }

        public void ChangeItemAmount (PurchasableVirtualItem item, int amount) {
            if (item != null) {
                ChangeItemAmount (item.ItemId, amount);
            }
        }

        /// <summary>
        /// Null and non-consumable IDs are skipped. A positive amount is given; anything else is
        /// taken as its negation, so -3 removes 3.
        /// </summary>
        public void ChangeItemAmount (string itemID, int amount) {
            if (itemID == null || IsItemNonConsumable (itemID)) {
                return;
            }

            if (amount > 0) {
                StoreInventory.GiveItem (itemID, amount);
            } else {
                StoreInventory.TakeItem (itemID, -amount);
            }
        }

        /// <summary>
        /// Checks run in order: billing support, then catalog membership, and each failure raises
        /// OnNoPurchases (the first also toasts) so the caller hears back. Passing both only starts
        /// the market flow; the result arrives later through OnPurchaseCompleted or the cancel and
        /// error handlers.
        /// </summary>
        public void PurchaseItem (string itemID, string payload = "default-payload") {
            if (!IsAllowed) {
                ShowBillingNotAllowMessage ();
                RaiseNoPurchases ();
                return;
            }
            if (Array.Find (IapItems.AllItems, i => i.ItemId == itemID) == null) {
                RaiseNoPurchases ();
                return;
            }
            SoomlaStore.BuyMarketItem (itemID, payload);
        }

        public void RestoreTransactions () {
            SoomlaStore.RestoreTransactions ();
        }

        /// <summary>
        /// Catalog handed to SoomlaStore.Initialize: three currencies and seven currency packs,
        /// each sold on the market under its own ID and granting a fixed amount of one currency,
        /// for example ItemGemPack2 grants 100 of CurrencyGemID.
        /// </summary>
        public class IapItems : IStoreAssets {
            public const string ItemRum2xID = "com.galsaren.piratesgulf.rum2x";
            public const string ItemRum4xID = "com.galsaren.piratesgulf.rum4x";
            public const string ItemGemPack1ID = "com.galsaren.piratesgulf.gempack1";
            public const string ItemGemPack2ID = "com.galsaren.piratesgulf.gempack2";
            public const string ItemGemPack3ID = "com.galsaren.piratesgulf.gempack3";
            public const string ItemGemPack4ID = "com.galsaren.piratesgulf.gempack4";
            public const string ItemGemPack5ID = "com.galsaren.piratesgulf.gempack5";

            public const string CurrencyGemID = "com.galsaren.piratesgulf.gem.coin";
            public const string CurrencyRum2xID = "com.galsaren.piratesgulf.rum2x.coin";
            public const string CurrencyRum4xID = "com.galsaren.piratesgulf.rum4x.coin";

            /// <summary>
            /// Currencies carry an empty name and description; only the ID is set.
            /// </summary>
            static VirtualCurrency CurrencyGem = new VirtualCurrency (
                string.Empty, string.Empty, CurrencyGemID
                );
            static VirtualCurrency CurrencyRum2x = new VirtualCurrency (
                string.Empty, string.Empty, CurrencyRum2xID
                );
            static VirtualCurrency CurrencyRum4x = new VirtualCurrency (
                string.Empty, string.Empty, CurrencyRum4xID
                );

            /// <summary>
            /// Arguments are empty name and description, the pack ID, the currency amount granted
            /// per purchase, that currency's ID, and a market purchase keyed by the same pack ID.
            /// </summary>
            static VirtualCurrencyPack ItemRum2x = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemRum2xID,
                1,
                CurrencyRum2xID,
                new PurchaseWithMarket (ItemRum2xID, 1.0)
                );
            static VirtualCurrencyPack ItemRum4x = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemRum4xID,
                1,
                CurrencyRum4xID,
                new PurchaseWithMarket (ItemRum4xID, 1.0)
                );
            static VirtualCurrencyPack ItemGemPack1 = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemGemPack1ID,
                25,
                CurrencyGemID,
                new PurchaseWithMarket (ItemGemPack1ID, 1.0)
                );
            static VirtualCurrencyPack ItemGemPack2 = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemGemPack2ID,
                100,
                CurrencyGemID,
                new PurchaseWithMarket (ItemGemPack2ID, 1.0)
                );
            static VirtualCurrencyPack ItemGemPack3 = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemGemPack3ID,
                350,
                CurrencyGemID,
                new PurchaseWithMarket (ItemGemPack3ID, 1.0)
                );
            static VirtualCurrencyPack ItemGemPack4 = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemGemPack4ID,
                600,
                CurrencyGemID,
                new PurchaseWithMarket (ItemGemPack4ID, 1.0)
                );
            static VirtualCurrencyPack ItemGemPack5 = new VirtualCurrencyPack (
                string.Empty, string.Empty,
                ItemGemPack5ID,
                1000,
                CurrencyGemID,
                new PurchaseWithMarket (ItemGemPack5ID, 1.0)
                );

            #region Catalog
            public static PurchasableVirtualItem[] NonConsumableItems = new PurchasableVirtualItem[] {
            };
            /// <summary>
            /// Every pack is consumable, so ChangeItemAmount accepts every non-null ID.
            /// </summary>
            public static PurchasableVirtualItem[] ConsumableItems = new PurchasableVirtualItem[] {
                ItemRum2x,
                ItemRum4x,
                ItemGemPack1,
                ItemGemPack2,
                ItemGemPack3,
                ItemGemPack4,
                ItemGemPack5,
            };
            /// <summary>
            /// Same items in the same order as ConsumableItems; AllPrices is indexed by position in
            /// this array.
            /// </summary>
            public static PurchasableVirtualItem[] AllItems = new PurchasableVirtualItem[] {
                ItemRum2x,
                ItemRum4x,
                ItemGemPack1,
                ItemGemPack2,
                ItemGemPack3,
                ItemGemPack4,
                ItemGemPack5,
            };
            /// <summary>
            /// One price per AllItems entry, in the same order: index 0 (ItemRum2x) is 1.99, index
            /// 6 (ItemGemPack5) is 24.99.
            /// </summary>
            public static float[] AllPrices = new float[] {
                1.99f,
                3.99f,
                0.99f,
                2.99f,
                9.99f,
                14.99f,
                24.99f
            };
            #endregion

            public int GetVersion () {
                return 1;
            }

            public VirtualCurrency[] GetCurrencies () {
                return new VirtualCurrency[] {
                    CurrencyGem,
                    CurrencyRum2x,
                    CurrencyRum4x,
                };
            }

            public VirtualGood[] GetGoods () {
                return new VirtualGood[] {
                };
            }

            /// <summary>
            /// Lists the same seven pack objects as AllItems, which PurchaseItem and the lookup
            /// helpers use.
            /// </summary>
            public VirtualCurrencyPack[] GetCurrencyPacks () {
                return new VirtualCurrencyPack[] {
                    ItemRum2x,
                    ItemRum4x,
                    ItemGemPack1,
                    ItemGemPack2,
                    ItemGemPack3,
                    ItemGemPack4,
                    ItemGemPack5,
                };
            }

            public VirtualCategory[] GetCategories () {
                return new VirtualCategory[] {
                };
            }
        }
        #endregion
    }
}
