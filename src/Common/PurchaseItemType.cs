namespace Client.Common {
    /// <summary>
    /// Kind of item bought in the shop.
    /// </summary>
    public enum PurchaseItemType {
        Hull,
        Sail,
        Cannon,
        CannonMuzzle,
        CannonChamber,
        Powerup
    }
}
