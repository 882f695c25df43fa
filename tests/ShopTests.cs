using Client.Common;
using Client.LocalLogics.PlayerProfileScene;
using Host;
using LeopotamGroup.Notifications;
using Xunit;

namespace Tests {
    /// <summary>The shop, and the rules it rests on.</summary>
    public class ShopTests : GameTest {
        /// <summary>A new player plays the tutorial (battle left by Exit) and opens the shop from it: level 1, 120 money, 5 gems.</summary>
        void QuickPlayToShop () {
            QuickPlayToPort ();
            TutorialBattle ();
            LeaveBattle ();
            Run ("tap TutorialShop");
            WaitFor (() => Find ("ShopMenu") != null && !Globals.IsUILocked);
            Assert.Equal (new[] { 1, 120, 5 }, new[] { Profile.Level, Profile.Money, Profile.Gems });
        }

        /// <summary>Taps a buy button and waits for the server's answer.</summary>
        void Buy (string button) {
            Run ("tap " + button);
            Assert.True (Globals.IsUILocked, button + " sent no purchase");
            WaitFor (() => !Globals.IsUILocked);
        }

        [Fact]
        public void ShopShowsPricesBuysWhatFundsAndLevelAllowUploadsShipAndTurnsPreview () {
            QuickPlayToShop ();

            // Stepping: each item with its price; hulls and cannons stop one past what is owned.
            Assert.Equal ("0", ButtonText ("HullBuyMoney"));
            Run ("tap HullNext", "tap HullNext");
            Assert.Equal (new[] { "150", "2" }, new[] { ButtonText ("HullBuyMoney"), ButtonText ("HullBuyGems") });
            Run ("tap CannonNext", "tap CannonNext");
            Assert.Equal (new[] { "200", "2" }, new[] { ButtonText ("CannonBuyMoney"), ButtonText ("CannonBuyGems") });
            Run ("tap SailNext");
            Assert.Equal ("50", ButtonText ("SailBuy"));

            // A sail for money: the price is taken and the sail is owned and fitted.
            Buy ("SailBuy");
            Assert.Equal (new[] { 70, 1 }, new[] { Profile.Money, Profile.Ship.SailID });
            Assert.Contains (1, Profile.AllowedSails);
            Assert.Equal ("70", Text ("Money"));
            Run ("tap SailNext");
            Buy ("SailBuy");
            Run ("tap SailNext");
            // Without the funds (20 left for 50) the refusal frees the shop and nothing changes.
            Buy ("SailBuy");
            Assert.False (LoadingIndicator.Instance.IsVisible);
            Assert.Equal (20, Profile.Money);
            Assert.DoesNotContain (3, Profile.AllowedSails);

            // Gems enough (5 for 2) but below the level (hull: 3, cannon: 5): nothing changes.
            Buy ("HullBuyGems");
            Buy ("CannonBuyMoney");
            Assert.Equal (new[] { 0, 0, 5, 20 }, new[] { Profile.AllowedHulls, Profile.AllowedCannons, Profile.Gems, Profile.Money });
            // Muzzle and chamber show the level they need and offer no buy button.
            Assert.Equal ("Needs level 4 and Cannon 1", Text ("MuzzleNext"));
            Assert.Null (Find ("MuzzleBuyMoney"));
            Assert.Null (Find ("ChamberBuyGems"));

            // Dragging the preview area across 3 world units turns the preview 30 degrees.
            var preview = Find ("PreviewRoot").transform;
            var before = preview.rotation.eulerAngles.y;
            Run ("drag ShopPreview 3 0");
            Assert.Equal (30f, (preview.rotation.eulerAngles.y - before + 360f) % 360f, 1);

            // Fit sail 1 (owned, not the last bought), close, and find it on the server after a restart.
            Run ("tap HullPrev", "tap SailPrev", "tap SailPrev");
            Assert.Equal ("0", ButtonText ("HullBuyMoney"));
            Run ("tap ShopClose");
            WaitFor (() => Find ("Fight") != null);
            RestartGame ();
            WaitForMenu ();
            Run ("tap Continue");
            WaitForPort ();
            Assert.Equal (1, Profile.Ship.SailID);
        }

        [Fact]
        public void BuyingEachPartTakesItsPriceAndGrantsIt () {
            QuickPlayToShop ();
            Run ("tap ShopClose");
            WaitFor (() => Find ("Fight") != null && !Globals.IsUILocked);
            // The server's account gets level 8 and funds for every part.
            ContinueWithServerProfiles (profile => {
                profile.Exp = 980;
                profile.Money = 10000;
                profile.Gems = 100;
            });
            Run ("tap Shop");
            WaitFor (() => Find ("ShopMenu") != null && !Globals.IsUILocked);

            Run ("tap HullNext");
            Buy ("HullBuyMoney");
            Assert.Equal (new[] { 1, 1, 9850 }, new[] { Profile.AllowedHulls, Profile.Ship.HullID, Profile.Money });
            Run ("tap CannonNext");
            Buy ("CannonBuyGems");
            Assert.Equal (new[] { 1, 1, 98 }, new[] { Profile.AllowedCannons, Profile.Ship.CannonID, Profile.Gems });
            Buy ("MuzzleBuyMoney");
            Assert.Equal (new[] { 1, 9750 }, new[] { Profile.Ship.MuzzleID, Profile.Money });
            Buy ("ChamberBuyGems");
            Assert.Equal (new[] { 1, 97 }, new[] { Profile.Ship.ChamberID, Profile.Gems });
            Buy ("Powerup0BuyMoney");
            Assert.Equal (new[] { 1, 9730 }, new[] { Profile.Ship.Powerup, Profile.Money });
        }

        [Fact]
        public void ShipConfigAfterShopClearsWhatIsNotOwnedAndServerKeepsTheFitted () {
            QuickPlayToShop ();
            // Owned parts fitted: uploaded as they are.
            Run ("tap ShopClose");
            Assert.Equal (new[] { 0, 0, 0 }, new[] { Profile.Ship.HullID, Profile.Ship.SailID, Profile.Ship.CannonID });
            WaitFor (() => Find ("Shop") != null && !Globals.IsUILocked);

            // Hull 1, sail 1 and cannon 1 are not owned: cleared to -1 before the upload.
            Run ("tap Shop", "tap HullNext", "tap SailNext", "tap CannonNext", "tap ShopClose");
            Assert.Equal (new[] { -1, -1, -1 }, new[] { Profile.Ship.HullID, Profile.Ship.SailID, Profile.Ship.CannonID });
            // The server's answer: the fitted ones are kept.
            WaitFor (() => Profile.Ship.HullID == 0);
            Assert.Equal (new[] { 0, 0 }, new[] { Profile.Ship.SailID, Profile.Ship.CannonID });
        }

        [Fact]
        public void PowerupRowIsLockedBelowItsFirstTierAndPricedFromIt () {
            var root = Build.Root ("Row");
            var row = root.AddComponent<ShopPowerupVisualItem> ();
            row.Icon = Build.Add<UITexture> (root, "Icon");
            row.Level = Build.Label (root, "Level");
            row.Requirement = Build.Label (root, "Requirement");
            row.BuyWithMoneyBtn = Build.Button (root, "Money");
            row.BuyWithGemsBtn = Build.Button (root, "Gems");
            root.SetActive (true);

            // Powerup 2 needs level 5: at level 4 its tier is -1.
            row.Init (2, 4);
            Assert.Equal (new[] { "", "Needs level 5" }, new[] { row.Level.text, row.Requirement.text });
            Assert.False (row.BuyWithMoneyBtn.gameObject.activeSelf || row.BuyWithGemsBtn.gameObject.activeSelf);

            // At level 5 the first tier (shown as 1) with its prices, and the buttons back.
            row.Init (2, 5);
            Assert.True (row.BuyWithMoneyBtn.gameObject.activeSelf && row.BuyWithGemsBtn.gameObject.activeSelf);
            Assert.Equal (new[] { "Level 1", "", "40", "3" }, new[] {
                row.Level.text, row.Requirement.text,
                row.BuyWithMoneyBtn.GetComponentInChildren<UILabel> ().text, row.BuyWithGemsBtn.GetComponentInChildren<UILabel> ().text
            });
        }
    }
}
