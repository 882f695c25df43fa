// Stand-in for Soomla's store (SoomlaStore, StoreEvents, StoreInventory in Soomla.Store), written for this project: no market, purchases answer unpaid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store {
    /// <summary>Store callbacks (subscribe with +=).</summary>
    public static class StoreEvents {
        /// <summary>Billing works.</summary>
        public static Action OnBillingSupported = delegate { };
        /// <summary>Billing does not work.</summary>
        public static Action OnBillingNotSupported = delegate { };
        /// <summary>An item was bought and paid: item, payload, market data.</summary>
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
        /// <summary>A purchase was not paid.</summary>
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
        /// <summary>Restore ended (true when it succeeded).</summary>
        public static Action<bool> OnRestoreTransactionsFinished = delegate { };
        /// <summary>Store error code.</summary>
        public static Action<int> OnUnexpectedStoreError = delegate { };
    }

    /// <summary>The store: takes the catalog and sells its currency packs.</summary>
    public static class SoomlaStore {
        static IStoreAssets _assets;
        static bool _isNextPurchasePaid;

        /// <summary>Takes the catalog and reports billing supported.</summary>
        public static void Initialize (IStoreAssets assets) {
            _assets = assets;
            StoreEvents.OnBillingSupported ();
        }

        /// <summary>For tests only: the next BuyMarketItem is paid.</summary>
        public static void MarkNextPurchasePaid () {
            _isNextPurchasePaid = true;
        }

        /// <summary>Buys a currency pack: unpaid (cancelled) unless marked paid, then its currency goes into the inventory.</summary>
        public static void BuyMarketItem (string itemId, string payload) {
            var pack = Array.Find (_assets.GetCurrencyPacks (), p => p.ItemId == itemId);
            if (pack == null) {
                StoreEvents.OnUnexpectedStoreError (0);
                return;
            }
            if (!_isNextPurchasePaid) {
                StoreEvents.OnMarketPurchaseCancelled (pack);
                return;
            }
            _isNextPurchasePaid = false;
            StoreInventory.GiveItem (pack.CurrencyItemId, pack.CurrencyAmount);
            StoreEvents.OnMarketPurchase (pack, payload, new Dictionary<string, string> ());
        }

        /// <summary>Restores nothing and reports success.</summary>
        public static void RestoreTransactions () {
            StoreEvents.OnRestoreTransactionsFinished (true);
        }
    }

    /// <summary>Currency balances, kept in PlayerPrefs.</summary>
    public static class StoreInventory {
        const string KeyPrefix = "store.balance.";

        /// <summary>Balance of a currency.</summary>
        public static int GetItemBalance (string itemId) {
            return PlayerPrefs.GetInt (KeyPrefix + itemId, 0);
        }

        /// <summary>Adds to a balance.</summary>
        public static void GiveItem (string itemId, int amount) {
            PlayerPrefs.SetInt (KeyPrefix + itemId, GetItemBalance (itemId) + amount);
        }

        /// <summary>Takes from a balance (not below 0).</summary>
        public static void TakeItem (string itemId, int amount) {
            PlayerPrefs.SetInt (KeyPrefix + itemId, Math.Max (0, GetItemBalance (itemId) - amount));
        }
    }
}
