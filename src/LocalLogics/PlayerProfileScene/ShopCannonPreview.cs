/*
 * Sets up the shop preview of a whole cannon: shows its money and gem prices and enables the
 * arrows that step to the previous or next cannon.
 */
namespace Client.LocalLogics.PlayerProfileScene
{
    using Client.Common;
    using LeopotamGroup.Common;
    using UnityEngine;

    internal sealed class ShopCannonPreview : MonoBehaviour
    {
        public UILabel BuyWithMoney;
        public UILabel BuyWithGems;
        public UIButton Prev;
        public UIButton Next;

        public void Init(int cannonID)
        {
            BuyWithMoney.text = UnitySingleton<ParametersManager>.Instance.GetCannonPrice(cannonID)[0].PackNumberToShortString();
            BuyWithGems.text = UnitySingleton<ParametersManager>.Instance.GetCannonPrice(cannonID)[1].PackNumberToShortString();

            Prev.isEnabled = cannonID > 0;
            // Example: with AllowedCannons 3, cannon 3 can still step forward but 4 cannot.
            // Stepping forward also stops at 9.
            Next.isEnabled = cannonID < 9 && cannonID <= UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedCannons;
        }
    }
}
