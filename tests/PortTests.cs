/*
 * Checks the port scene, its menus and the managers behind them. Most tests start the game through
 * the host, reach the port by quick play or the whole tutorial, and act through tap, slide and
 * wait commands. ContinueToPort restarts on the same data folder and continues with the saved
 * account; it can first run a hook on the main menu, so saved settings can be changed before the
 * port reads them. Other tests call components directly: static progress texts, a leaderboard
 * prefab, a private rate counter reached by reflection, and the purchase manager before any frame
 * has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Client.Common;
using Client.LocalLogics.MatchingScene;
using Client.LocalLogics.PlayerProfileScene;
using Host;
using LeopotamGroup.FX;
using LeopotamGroup.Network;
using LeopotamGroup.Notifications;
using LeopotamGroup.Serialization;
using Soomla.Store;
using UnityEngine;
using Xunit;
using Items = Client.Common.IapManager.IapItems;

namespace Tests {
    /// <summary>The port and its menus and the rules they rest on.</summary>
    public class PortTests : GameTest {
        /// <summary>A restart of the game, then Continue with the saved account; before is done on the main menu.</summary>
        void ContinueToPort (Action before = null) {
            // There is no wait for the menu. The hook and the Continue tap follow the restart at
            // once, so the hook's settings are in place before Continue signs in.
            RestartGame ();
            if (before != null) {
                before ();
            }
            Run ("tap Continue");
            WaitForPort ();
        }

        /// <summary>What the game prints while the action runs.</summary>
        static string Printed (Action action) {
            // Console output goes to a StringWriter while the action runs. The finally block puts
            // the old writer back even when an assertion inside throws, so later output is not
            // swallowed.
            var old = Console.Out;
            var text = new StringWriter ();
            Console.SetOut (text);
            try {
                action ();
            } finally {
                Console.SetOut (old);
            }
            return text.ToString ();
        }

        static string Progress (AchievementVisualItem row) {
            // Inactive labels are searched too, so a row whose Progress label is hidden still
            // yields its text.
            return Array.Find (row.GetComponentsInChildren<UILabel> (true), l => l.gameObject.name == "Progress").text;
        }

        [Fact]
        public void PortShowsProfileShipRumTimerAchievementIconAlbatrossAndGulls () {
            StartGame ();
            // A rum booster bought and paid on the device before sign-in; sign-in uploads it.
            SoomlaStore.MarkNextPurchasePaid ();
            IapManager.Instance.PurchaseItem (Items.ItemRum2xID);
            Run ("tap QuickPlay");
            WaitForPort ();
            Assert.StartsWith ("Sailor ", Text ("PlayerName"));
            Assert.Equal ("1", Text ("Level"));
            Assert.Equal ("0/20", Text ("Exp"));
            Assert.Equal ("100", Text ("Money"));
            Assert.Equal ("5", Text ("Gems"));
            Assert.NotNull (Find ("CannonMount"));
            // The cannon mount sits two levels below the player's ship object.
            Assert.Equal ("PlayerShip", Find ("CannonMount").transform.parent.parent.name);
            // The uploaded booster shows its timer through the localized pattern. No 4x booster
            // shows, the device's rum balance is back to 0, and no achievement waits.
            Assert.Equal (string.Format (Localization.Get ("booster.timer"), 6, 23, 59), Text ("Rum2xTimer"));
            Assert.Null (Find ("Rum4xBooster"));
            Assert.Equal (0, IapManager.Instance.GetItemAmount (Items.CurrencyRum2xID));
            Assert.Null (Find ("AchievementIcon"));

            // Gulls on the second sound channel; the albatross reaches its waypoints one after the other.
            var gull = Find ("EnvironmentSounds").GetComponent<EnvironmentSounds> ().GullFX;
            // Waits up to 2 s of game time for the gull effect to play on that channel.
            WaitFor (() => SoundManager.Instance.GetPlayingFX (SoundFXChannel.Second) == gull, 2f);
            var bird = Find ("Albatross").transform;
            var points = Find ("Waypoints").transform;
            var reached = new List<int> ();
            WaitFor (() => {
                for (var i = 0; i < points.childCount; i++) {
                    // A waypoint counts when the bird comes within a squared distance of 1.2
                    // (about 1.1 units), and only if it is not the last one recorded, so lingering
                    // near a point adds it once.
                    if ((points.GetChild (i).position - bird.position).sqrMagnitude < 1.2f && (reached.Count == 0 || reached[reached.Count - 1] != i)) {
                        reached.Add (i);
                    }
                }
                // Stops at three visits, with up to 90 s of game time to get there.
                return reached.Count == 3;
            }, 90f);
            // Each visit must be the next waypoint in child order, wrapping after the third; for
            // example 2, then 0, then 1.
            Assert.Equal ((reached[0] + 1) % 3, reached[1]);
            Assert.Equal ((reached[1] + 1) % 3, reached[2]);

            // An escape from the tutorial battle earns achievement 6: its icon waits in the port.
            TutorialBattle ();
            LeaveBattle ();
            Assert.NotNull (Find ("AchievementIcon"));
        }

        [Fact]
        public void OptionsSlidersSetVolumesKeptAfterRestartAndLanguageButtonsChangeTexts () {
            PassTutorial ();
            // The sliders set the sound manager's volumes at once.
            Run ("tap Options", "slide Sound 0.25", "slide Music 0.5");
            Assert.Equal (0.25f, SoundManager.Instance.SoundVolume);
            Assert.Equal (0.5f, SoundManager.Instance.MusicVolume);
            Run ("tap Russian");
            // The language buttons on the options menu relabel it immediately.
            Assert.Equal ("Музыка", Text ("MusicLabel"));
            Run ("tap English");
            Assert.Equal ("Music", Text ("MusicLabel"));
            Run ("tap OptionsClose");

            // After a restart the volumes come back, both in the sound manager and on the sliders.
            ContinueToPort ();
            Assert.Equal (0.25f, SoundManager.Instance.SoundVolume);
            Assert.Equal (0.5f, SoundManager.Instance.MusicVolume);
            Run ("tap Options");
            Assert.Equal (0.25f, Find ("Sound").GetComponent<UISlider> ().value);
            Assert.Equal (0.5f, Find ("Music").GetComponent<UISlider> ().value);
        }

        [Fact]
        public void StoreAnswersUnpaidInShopAndBalanceIsUploadedAtSignIn () {
            StartGame ();
            // 25 gems given on the device before sign-in are added to the new account's 5, making
            // 30, and the device balance drops to 0.
            StoreInventory.GiveItem (Items.CurrencyGemID, 25);
            Run ("tap QuickPlay");
            WaitForPort ();
            Assert.Equal (30, Profile.Gems);
            Assert.Equal ("30", Text ("Gems"));
            Assert.Equal (0, StoreInventory.GetItemBalance (Items.CurrencyGemID));

            TutorialBattle ();
            LeaveBattle ();
            Run ("tap TutorialShop");
            WaitFor (() => Find ("GemPack1") != null);
            var before = JsonSerialization.Serialize (Profile);
            // No purchase was marked as paid, so buying the pack is cancelled. The toast says so,
            // the loading indicator is hidden, and the serialized profile is unchanged.
            Run ("tap GemPack1");
            WaitFor (() => !Globals.IsUILocked);
            Assert.Equal (Localization.Get ("iap.purchase-cancelled"), ToastManager.Instance.LastToast);
            Assert.False (LoadingIndicator.Instance.IsVisible);
            Assert.Equal (before, JsonSerialization.Serialize (Profile));
            Assert.Equal ("30", Text ("Gems"));
            Assert.Equal (0, StoreInventory.GetItemBalance (Items.CurrencyGemID));
        }

        [Fact]
        public void LeaderBoardShowsARowPerAccountAndThePlayersRow () {
            QuickPlayToPort ();
            var guest = Text ("PlayerName");
            // A second player on this server: the twitter account, which then plays the tutorial.
            RestartGame ();
            Run ("tap RestoreTW");
            WaitForPort ();
            FinishTutorial ();
            Run ("tap LeaderBoard");
            // The rows arrive asynchronously, so the wait lasts until all three are built: two
            // ranked rows, then the player's own.
            WaitFor (() => Find ("LeaderBoardItems") != null && Find ("LeaderBoardItems").transform.childCount == 3);
            var rows = Find ("LeaderBoardItems").GetComponentsInChildren<LeaderBoardVisualItem> ();
            // The twitter account ranks first, and its row repeats at the end as the player's row.
            Assert.Equal (new[] { "1", "2", "1" }, Array.ConvertAll (rows, r => r.Order.text));
            Assert.Equal (new[] { "Twitter Captain", guest, "Twitter Captain" }, Array.ConvertAll (rows, r => r.Name.text));
        }

        [Fact]
        public void AchievementsShowEightRowsAndTheEarnedRewardIsClaimed () {
            PassTutorial ();
            Assert.NotNull (Find ("AchievementIcon"));
            Run ("tap Achievements");
            var rows = Find ("AchievementItems").GetComponentsInChildren<AchievementVisualItem> ();
            Assert.Equal (8, rows.Length);
            var progress = Array.ConvertAll (rows, Progress);
            // A null text marks an achievement that is met and whose reward is waiting, as in row
            // 6 here.
            Assert.Equal (new[] { "0/1", "", "20/200", "", "", "0/1", null, "" }, progress);
            var money = Profile.Money;
            Run ("wait 0.1", "tap GetReward");
            // The claim completes asynchronously. Once achievement 6 reaches level 1, the 20 money
            // is in the profile and the row counts toward its next tier.
            WaitFor (() => Profile.Achievements[6] == 1);
            Assert.Equal (money + 20, Profile.Money);
            Assert.Equal ("0/5", Progress (rows[6]));
            Assert.Null (Find ("GetReward"));
            Run ("tap AchievementsClose");
            Assert.Equal ((money + 20).ToString (), Text ("Money"));
            // Closing the menu updates the money label, and the port's icon is gone because no
            // reward waits.
            Assert.Null (Find ("AchievementIcon"));
        }

        [Fact]
        public void BarrelGivesMoneyOnTheFirstTapOfTheDayOnly () {
            PassTutorial ();
            var money = Profile.Money;
            // The first tap of the day pays 50 money, and the wait lasts until the UI unlocks.
            Run ("tap Barrel");
            WaitFor (() => !Globals.IsUILocked);
            Assert.Equal (money + 50, Profile.Money);
            Assert.Equal ((money + 50).ToString (), Text ("Money"));
            // A second tap shows the no-bonus panel and leaves the money unchanged.
            Run ("tap Barrel");
            Assert.NotNull (Find ("BarrelNoBonus"));
            WaitFor (() => !Globals.IsUILocked);
            Assert.Equal (money + 50, Profile.Money);
            Assert.Equal ((money + 50).ToString (), Text ("Money"));
        }

        [Fact]
        public void RatePromptAfterThreeDaysOkLaterAndNever () {
            PassTutorial ();
            // Three days counted, the last one today (as the matching scene counts them).
            Action threeDays = () => {
                Settings.RatedDays = 3;
                // The day is stored as a yyyyMMdd integer of today's UTC date.
                Settings.LastRatedDay = int.Parse (DateTime.UtcNow.ToString ("yyyyMMdd"));
                Settings.RatedLastDayAttempts = 2;
            };

            ContinueToPort (threeDays);
            // At three counted days the rate menu replaces the port's Fight button until a choice
            // is made.
            Assert.NotNull (Find ("RateMenu"));
            Assert.Null (Find ("Fight"));
            Run ("tap RateLater");
            Assert.NotNull (Find ("Fight"));
            // Later resets the counters to zero, so the next visit shows no prompt.
            ContinueToPort ();
            Assert.Equal (new[] { 0, 0, 0 }, new[] { Settings.RatedDays, Settings.LastRatedDay, Settings.RatedLastDayAttempts });
            Assert.Null (Find ("RateMenu"));

            ContinueToPort (threeDays);
            // OK prints the store page marker. With three days set again, the prompt does not come
            // back.
            Assert.Contains ("[store page]", Printed (() => Run ("tap RateOK")));
            Assert.NotNull (Find ("Fight"));
            ContinueToPort (threeDays);
            Assert.Null (Find ("RateMenu"));
            Assert.NotNull (Find ("Fight"));

            // The never flag is cleared first, so the final check shows that RateNever set it.
            // Never opens no store page.
            ContinueToPort (() => {
                Settings.IsNeverRateAgain = false;
                threeDays ();
            });
            Assert.DoesNotContain ("[store page]", Printed (() => Run ("tap RateNever")));
            ContinueToPort (threeDays);
            Assert.True (Settings.IsNeverRateAgain);
            Assert.Null (Find ("RateMenu"));
        }

        [Fact]
        public void TutorialLeadsThroughBattleAndShopThenTheMenuShows () {
            QuickPlayToPort ();
            // Before the tutorial battle, the port's menu is hidden and the shop button does
            // nothing.
            Assert.Null (Find ("ProfileMenu"));
            Run ("tap TutorialShop");
            Assert.Null (Find ("ShopMenu"));
            TutorialBattle ();
            LeaveBattle ();
            Assert.Null (Find ("ProfileMenu"));
            Run ("tap TutorialShop");
            WaitFor (() => Find ("ShopMenu") != null);
            string serverProfile = null;
            // The profile is fetched from the server to show that the tutorial is recorded there,
            // not only in the session.
            NetworkManager.Instance.GetProfile ((err, data) => serverProfile = data);
            WaitFor (() => serverProfile != null);
            Assert.True (JsonSerialization.Deserialize<PlayerProfile> (serverProfile).IsTutorialPassed);
            Run ("tap ShopClose");
            WaitFor (() => Find ("ProfileMenu") != null);

            // After a restart the tutorial does not repeat, and Fight shows.
            ContinueToPort ();
            Assert.NotNull (Find ("Fight"));
        }

        [Fact]
        public void ProgressTextCompletedCountingThresholdAndMet () {
            // No game is started. The session's profile is set directly, with 15 wins and no extra
            // cannons allowed.
            PlayerManager.Instance.Session.Profile = new PlayerProfile { Wins = 15, AllowedCannons = 0 };
            var completed = Localization.Get ("achievement.completed");
            // Tiers -1 and 3 both give the completed text.
            Assert.Equal (completed, AchievementVisualItem.GetProgressText (0, -1));
            Assert.Equal (completed, AchievementVisualItem.GetProgressText (0, 3));
            // Counting: 15 wins at level 2 are 4 past the earlier levels' 1 and 10, of 50; met at level 0.
            Assert.Equal ("4/50", AchievementVisualItem.GetProgressText (0, 2));
            // Tier 0 needs 1 win, which is already met, so there is nothing to count and the text
            // is null.
            Assert.Null (AchievementVisualItem.GetProgressText (0, 0));
            // Threshold: no counter below, null once met.
            Assert.Equal (string.Empty, AchievementVisualItem.GetProgressText (1, 0));
            // Achievement 1 is met once one cannon is allowed.
            Profile.AllowedCannons = 1;
            Assert.Null (AchievementVisualItem.GetProgressText (1, 0));
        }

        [Fact]
        public void LeaderBoardPlacesPlayerRowTopTenAndCups () {
            StartGame ();
            // Each row is a new prefab instance, given a place, a name, exp 80 and score 7.
            Func<int, LeaderBoardVisualItem> row = place => {
                var item = UnityEngine.Object.Instantiate (Prefabs.LeaderBoardItem);
                item.Init (place, "Name", "80", "7");
                return item;
            };
            // Places above 100 show less 100, and past 10 as >10: 105 gives 5, 110 gives 10 and
            // 111 gives >10, while 11 shows as it is. Exp 80 shows level 3.
            var player = row (105);
            Assert.Equal ("5", player.Order.text);
            Assert.Equal ("3", player.Level.text);
            Assert.Equal ("7", player.Score.text);
            Assert.Equal (">10", row (111).Order.text);
            Assert.Equal ("10", row (110).Order.text);
            Assert.Equal ("11", row (11).Order.text);
            var first = row (1);
            // Cups go on the top places. Place 1 gets cup 0, place 103 gets cup 2, and places 4
            // and 100 get none.
            Assert.True (first.CupIcon.gameObject.activeSelf);
            Assert.Equal ("lb_cup_0", first.CupIcon.spriteName);
            Assert.Equal ("lb_cup_2", row (103).CupIcon.spriteName);
            Assert.False (row (4).CupIcon.gameObject.activeSelf);
            Assert.False (row (100).CupIcon.gameObject.activeSelf);
        }

        [Fact]
        public void RateCountingFirstVisitAttemptSecondDayThenNothing () {
            // A bare component with no scene lets the rate counter be called on its own, through
            // reflection, with the live settings.
            var logic = new GameObject ("Matching").AddComponent<MatchingSceneLogic> ();
            var update = typeof (MatchingSceneLogic).GetMethod ("UpdateRateAppStats", BindingFlags.Instance | BindingFlags.NonPublic);
            Func<int[]> visit = () => {
                update.Invoke (logic, null);
                return new[] { Settings.RatedDays, Settings.RatedLastDayAttempts };
            };
            var today = int.Parse (DateTime.UtcNow.ToString ("yyyyMMdd"));
            // The last day is long past and there are 2 attempts. The first visit restarts the
            // count today, at 0 days and 1 attempt.
            Settings.LastRatedDay = 20000101;
            Settings.RatedLastDayAttempts = 2;
            Assert.Equal (new[] { 0, 1 }, visit ());
            Assert.Equal (today, Settings.LastRatedDay);
            // A second visit on the same day counts the day, giving 1 day and 2 attempts. A third
            // visit changes nothing.
            Assert.Equal (new[] { 1, 2 }, visit ());
            Assert.Equal (new[] { 1, 2 }, visit ());
            // The counters were saved to PlayerPrefs.
            Assert.Contains ("\"r2\":1", PlayerPrefs.GetString ("settings", ""));

            Settings.LastRatedDay = 0;
            // With never rate again set, a visit changes nothing, not even the last day.
            Settings.IsNeverRateAgain = true;
            Assert.Equal (new[] { 1, 2 }, visit ());
            Assert.Equal (0, Settings.LastRatedDay);
            Settings.IsNeverRateAgain = false;
            // Counting also stops at 3 days.
            Settings.RatedDays = 3;
            Assert.Equal (new[] { 3, 2 }, visit ());
            Assert.Equal (0, Settings.LastRatedDay);
        }

        [Fact]
        public void IapGuardsBillingUnknownIdAmountsAndPrices () {
            var noPurchases = 0;
            IapManager.Instance.OnNoPurchases += () => noPurchases++;
            // Before any frame, billing is not allowed. The purchase shows that toast and raises
            // OnNoPurchases.
            IapManager.Instance.PurchaseItem (Items.ItemGemPack1ID);
            Assert.Equal (Localization.Get ("iap.billing-not-allowed"), ToastManager.Instance.LastToast);
            Assert.Equal (1, noPurchases);

            // One frame later, billing is allowed.
            EngineLoop.Step (GameHost.FrameTime);
            Assert.True (IapManager.Instance.IsAllowed);
            // The toast is cleared, so the next check shows that an unknown id raises
            // OnNoPurchases without any toast.
            ToastManager.Instance.ShowToast (null);
            IapManager.Instance.PurchaseItem ("com.example.unknown");
            Assert.Equal (2, noPurchases);
            Assert.Null (ToastManager.Instance.LastToast);

            // Null items and null ids change nothing.
            IapManager.Instance.ChangeItemAmount ((PurchasableVirtualItem) null, 5);
            IapManager.Instance.ChangeItemAmount ((string) null, 5);
            Assert.Equal (0, StoreInventory.GetItemBalance (null));
            IapManager.Instance.ChangeItemAmount (Items.CurrencyGemID, 5);
            // Amounts add up: 5 and then -3 leave 2.
            IapManager.Instance.ChangeItemAmount (Items.CurrencyGemID, -3);
            Assert.Equal (2, IapManager.Instance.GetItemAmount (Items.CurrencyGemID));
            var nonConsumables = Items.NonConsumableItems;
            // The static list of non-consumables is swapped for one that holds gem pack 1, whose
            // amount then stays 0. The finally block restores it, so later tests see the real
            // list.
            Items.NonConsumableItems = new[] { IapManager.Instance.GetItem (Items.ItemGemPack1ID) };
            try {
                IapManager.Instance.ChangeItemAmount (Items.ItemGemPack1ID, 4);
                Assert.Equal (0, IapManager.Instance.GetItemAmount (Items.ItemGemPack1ID));
            } finally {
                Items.NonConsumableItems = nonConsumables;
            }

            // A catalog item gives its price. A null item and a new pack not taken from the
            // manager both price at 0.
            Assert.Equal (9.99f, IapManager.Instance.GetItemPrice (IapManager.Instance.GetItem (Items.ItemGemPack3ID)));
            Assert.Equal (0f, IapManager.Instance.GetItemPrice (null));
            Assert.Equal (0f, IapManager.Instance.GetItemPrice (new VirtualCurrencyPack ("", "", "com.example.pack", 1, Items.CurrencyGemID, null)));
        }
    }
}
