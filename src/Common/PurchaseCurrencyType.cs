namespace Client.Common {
    /// <summary>
    /// Currency of a purchase or reward. Soft is money and Hard is gems.
    /// </summary>
    public enum PurchaseCurrencyType {
        Money = 0,
        Gems = 1,
        Soft = Money,
        Hard = Gems
    }
}
