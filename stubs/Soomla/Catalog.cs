// Stand-in for Soomla's store catalog types (Soomla, Soomla.Store), written for this project.
namespace Soomla {
    /// <summary>An item of the store catalog.</summary>
    public abstract class VirtualItem {
        /// <summary>Display name.</summary>
        public readonly string Name;
        /// <summary>Description.</summary>
        public readonly string Description;
        /// <summary>Catalog id.</summary>
        public readonly string ItemId;

        /// <summary>Makes the item.</summary>
        protected VirtualItem (string name, string description, string itemId) {
            Name = name;
            Description = description;
            ItemId = itemId;
        }
    }
}

namespace Soomla.Store {
    /// <summary>How an item is paid.</summary>
    public abstract class PurchaseType { }

    /// <summary>Paid through the market (app store).</summary>
    public sealed class PurchaseWithMarket : PurchaseType {
        /// <summary>Market product id.</summary>
        public readonly string ProductId;
        /// <summary>Market price.</summary>
        public readonly double Price;

        /// <summary>Makes the purchase type.</summary>
        public PurchaseWithMarket (string productId, double price) {
            ProductId = productId;
            Price = price;
        }
    }

    /// <summary>An item that can be bought.</summary>
    public abstract class PurchasableVirtualItem : VirtualItem {
        /// <summary>How it is paid.</summary>
        public readonly PurchaseType PurchaseType;

        /// <summary>Makes the item.</summary>
        protected PurchasableVirtualItem (string name, string description, string itemId, PurchaseType purchaseType)
            : base (name, description, itemId) {
            PurchaseType = purchaseType;
        }
    }

    /// <summary>A currency whose balance the inventory keeps.</summary>
    public sealed class VirtualCurrency : VirtualItem {
        /// <summary>Makes the currency.</summary>
        public VirtualCurrency (string name, string description, string itemId) : base (name, description, itemId) { }
    }

    /// <summary>A bought amount of a currency.</summary>
    public sealed class VirtualCurrencyPack : PurchasableVirtualItem {
        /// <summary>Amount given.</summary>
        public readonly int CurrencyAmount;
        /// <summary>Id of the currency given.</summary>
        public readonly string CurrencyItemId;

        /// <summary>Makes the pack.</summary>
        public VirtualCurrencyPack (string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base (name, description, itemId, purchaseType) {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }
    }

    /// <summary>A bought good (the catalog lists none).</summary>
    public abstract class VirtualGood : PurchasableVirtualItem {
        /// <summary>Makes the good.</summary>
        protected VirtualGood (string name, string description, string itemId, PurchaseType purchaseType)
            : base (name, description, itemId, purchaseType) { }
    }

    /// <summary>A group of goods (the catalog lists none).</summary>
    public sealed class VirtualCategory { }

    /// <summary>The game's catalog handed to SoomlaStore.Initialize.</summary>
    public interface IStoreAssets {
        /// <summary>Catalog version.</summary>
        int GetVersion ();
        /// <summary>Currencies.</summary>
        VirtualCurrency[] GetCurrencies ();
        /// <summary>Goods.</summary>
        VirtualGood[] GetGoods ();
        /// <summary>Currency packs.</summary>
        VirtualCurrencyPack[] GetCurrencyPacks ();
        /// <summary>Categories.</summary>
        VirtualCategory[] GetCategories ();
    }
}
