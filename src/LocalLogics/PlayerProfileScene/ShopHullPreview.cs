/*
 * Sets up the shop preview of a hull: shows its money and gem prices and enables the previous and
 * next arrows.
 */
namespace Client.LocalLogics.PlayerProfileScene
{
    using Client.Common;
    using LeopotamGroup.Common;
    using UnityEngine;

    internal sealed class ShopHullPreview : MonoBehaviour
    {
        public UILabel BuyWithMoney;
        public UILabel BuyWithGems;
        public UIButton Prev;
        public UIButton Next;

        public void Init(int hullID)
        {
            BuyWithMoney.text = UnitySingleton<ParametersManager>.Instance.GetHullPrice(hullID)[0].PackNumberToShortString();
            BuyWithGems.text = UnitySingleton<ParametersManager>.Instance.GetHullPrice(hullID)[1].PackNumberToShortString();

            Prev.isEnabled = hullID > 0;
            // Next is off from hull 20 onward and past the allowed hulls. With AllowedHulls 5,
            // hull 5 can step forward but hull 6 cannot.
            Next.isEnabled = hullID < 20 && hullID <= UnitySingleton<PlayerManager>.Instance.Session.Profile.AllowedHulls;
        }
    }
}
