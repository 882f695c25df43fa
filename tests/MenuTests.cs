/*
 * Drives the main menu through the host and checks the session's settings, its profile, the
 * on-screen labels and the settings JSON saved in PlayerPrefs. Each test is a new GameTest
 * instance on a new data folder. The tap, web-done and wait commands go through Run, which fails
 * on any command the host rejects, and WaitFor runs frames until the expected screen shows. Tests
 * that need a saved account first make one with quick play and a restart through SavedGuestOnMenu.
 */
using System.Collections.Generic;
using Client.Common;
using Host;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>The main menu: sign-in, continue, languages, quit and log out, and the rules they rest on.</summary>
    public class MenuTests : GameTest {
        /// <summary>The settings as stored in PlayerPrefs.</summary>
        static PlayerManager.PlayerSettings SavedSettings () {
            // Reads back what was written under the settings key, so a test can tell a value kept
            // only in memory from one that was actually saved.
            return JsonSerialization.Deserialize<PlayerManager.PlayerSettings> (PlayerPrefs.GetString ("settings", null));
        }

        /// <summary>A temporary account made and saved, then the game restarted on the menu; returns its login.</summary>
        string SavedGuestOnMenu () {
            // Quick play makes the account. The restart keeps the same data folder, so the server
            // still has the account, and WaitForMenu passes only once Continue shows and QuickPlay
            // is gone. The login is read before the restart.
            QuickPlayToPort ();
            var guest = Settings.Login;
            RestartGame ();
            WaitForMenu ();
            return guest;
        }

        [Fact]
        public void QuickPlayMakesTemporaryAccountAndShowsPort () {
            QuickPlayToPort ();
            Assert.StartsWith ("guest-", Settings.Login);
            Assert.StartsWith ("Sailor ", Text ("PlayerName"));
            // The first port visit shows a new account's opening figures: level 1, 0/20 exp, 100
            // money and 5 gems.
            Assert.Equal (new[] { "1", "0/20", "100", "5" }, new[] { Text ("Level"), Text ("Exp"), Text ("Money"), Text ("Gems") });
            // The saved copy must match the session's login and password and mark the account as
            // temporary.
            var saved = SavedSettings ();
            Assert.Equal (Settings.Login, saved.Login);
            Assert.Equal (Settings.Password, saved.Password);
            Assert.True (saved.IsTempAccount);
        }

        [Fact]
        public void ContinueAfterRestartReachesSameProfile () {
            QuickPlayToPort ();
            var login = Settings.Login;
            // The whole profile is kept as JSON, so the check after Continue covers every
            // serialized field, not only the labels.
            var profile = JsonSerialization.Serialize (Profile);
            RestartGame ();
            WaitForMenu ();
            Assert.NotNull (Find ("Continue"));
            Assert.Null (Find ("QuickPlay"));
            Run ("tap Continue");
            WaitForPort ();
            Assert.Equal (login, Settings.Login);
            Assert.Equal (profile, JsonSerialization.Serialize (Profile));
        }

        [Fact]
        public void SocialSignInLinksTemporaryAccount () {
            var guest = SavedGuestOnMenu ();
            // Done before the page has loaded: back to the menu, nothing changed.
            Run ("tap facebook", "web-done");
            Assert.NotNull (Find ("Continue"));
            Assert.Equal (guest, Settings.Login);
            Assert.False (Globals.IsUILocked);

            // The closed view is destroyed at the end of the frame.
            Run ("wait 1");
            // Every URL the view loads is recorded. Only the last one, the page that ends the
            // sign-in, is checked.
            var urls = new List<string> ();
            WebViewManager.OnEventHandler onLoad = (err, url) => urls.Add (url);
            WebViewManager.Instance.OnLoadUrl += onLoad;
            Run ("tap facebook");
            WaitForPort ();
            WebViewManager.Instance.OnLoadUrl -= onLoad;
            Assert.Equal ("http://pg.example:5000/socials/facebook/valid", urls[urls.Count - 1]);
            Assert.Equal ("Facebook Captain", Text ("PlayerName"));
            // The social account replaces the guest both in memory and in the saved settings, and
            // it is no longer temporary.
            Assert.Equal ("facebook-1", Settings.Login);
            Assert.False (Settings.IsTempAccount);
            Assert.Equal ("facebook-1", SavedSettings ().Login);
            Assert.False (SavedSettings ().IsTempAccount);
            // The guest's 100 money and 5 gems merged into the new account's own.
            Assert.Equal (new[] { 200, 10 }, new[] { Profile.Money, Profile.Gems });
            Assert.Equal (new[] { "200", "10" }, new[] { Text ("Money"), Text ("Gems") });
        }

        [Fact]
        public void RestoreSignsInWithoutMerging () {
            // Restoring with the twitter account signs straight into it. Its balances stay 100 and
            // 5, where linking in the test above gives 200 and 10.
            SavedGuestOnMenu ();
            Run ("tap RestoreTW");
            WaitForPort ();
            Assert.Equal ("twitter-1", Settings.Login);
            Assert.Equal ("Twitter Captain", Text ("PlayerName"));
            Assert.Equal (new[] { 100, 5 }, new[] { Profile.Money, Profile.Gems });
        }

        [Fact]
        public void LanguageButtonsChangeMenuTexts () {
            StartGame ();
            // The texts change within the same command, so no frame wait is needed before the
            // checks.
            Run ("tap Russian");
            Assert.Equal ("Быстрая игра", ButtonText ("QuickPlay"));
            Assert.Equal ("Восстановить через Facebook", ButtonText ("RestoreFB"));
            Run ("tap English");
            Assert.Equal ("Quick play", ButtonText ("QuickPlay"));
            Assert.Equal ("Restore with Facebook", ButtonText ("RestoreFB"));
        }

        [Fact]
        public void BackOnMainMenuQuitsUnlessSigningIn () {
            StartGame ();
            // With the sign-in view open, Back does not request a quit. Once web-done has closed
            // the view, Back does.
            Run ("tap facebook", "tap Back");
            Assert.False (Host.QuitRequested);
            Run ("web-done", "tap Back");
            Assert.True (Host.QuitRequested);
        }

        [Fact]
        public void BackOnPortLogsOutToMainMenu () {
            // Back from the port's menu returns to the main menu, which still offers Continue, and
            // closes the server connection.
            PassTutorial ();
            Run ("tap Back");
            WaitForMenu ();
            Assert.NotNull (Find ("Continue"));
            Assert.False (NetworkManager.Instance.IsConnected);
        }

        [Fact]
        public void MissingOrMalformedSettingsGiveSavedDefaults () {
            // Each pass restarts with a different stored value: nothing written by this test,
            // malformed JSON, and the JSON literal null. Every case must fall back to a new
            // PlayerSettings and write its serialized form back under the key.
            var defaults = JsonSerialization.Serialize (new PlayerManager.PlayerSettings ());
            foreach (var stored in new[] { null, "{broken", "null" }) {
                Host.Stop ();
                if (stored != null) {
                    PlayerPrefs.SetString ("settings", stored);
                }
                StartGame ();
                // The defaults are no login and full volumes, so the menu offers quick play.
                Assert.Equal ("", Settings.Login);
                Assert.Equal (new[] { 1f, 1f }, new[] { Settings.SoundVolume, Settings.MusicVolume });
                Assert.NotNull (Find ("QuickPlay"));
                Assert.Equal (defaults, PlayerPrefs.GetString ("settings", null));
            }
        }

        [Fact]
        public void GetContentKeepsOnePendingCall () {
            StartGame ();
            // The menu would answer the page itself: take it out of the way.
            Find ("MainMenu").SetActive (false);
            string loaded = null;
            WebViewManager.Instance.OnLoadUrl += (err, url) => loaded = url;
            WebViewManager.Instance.LoadUrl ("http://pg.example:5000/socials/twitter");
            // GetContent is tried only once a page has loaded.
            WaitFor (() => loaded != null);

            string first = null, second = "none";
            WebViewManager.Instance.GetContent (page => first = page);
            // Three calls come in one frame. The first stays pending, the null callback does not
            // take its place, and the third is answered at once with null because a call is
            // already waiting.
            WebViewManager.Instance.GetContent (null);
            WebViewManager.Instance.GetContent (page => second = page);
            Assert.Null (second);
            Assert.Null (first);
            // The pending call is answered in the next frame with the loaded page.
            Host.Wait (GameHost.FrameTime);
            Assert.Contains ("twitter-1", first);

            string third = null;
            // With nothing pending, a new call gets the same page again.
            WebViewManager.Instance.GetContent (page => third = page);
            Host.Wait (GameHost.FrameTime);
            Assert.Equal (first, third);
        }

        [Fact]
        public void WrongSavedPasswordShowsErrorThenMenu () {
            SavedGuestOnMenu ();
            // The wrong password is saved as well as set. The language is switched directly so the
            // error text can be checked in Russian.
            Settings.Password = "wrong";
            PlayerManager.Instance.SavePreferences ();
            Localization.language = "Russian";
            Run ("tap Continue");
            WaitFor (() => Find ("Error") != null);
            Assert.Equal ("Неверный логин или пароль", Text ("Error"));
            // The error hides the menu's buttons. It closes on its own within 5 s of game time,
            // and the main menu returns.
            Assert.Null (Find ("Continue"));
            WaitFor (() => Find ("Error") == null, 5f);
            Assert.NotNull (Find ("Continue"));
            Assert.Equal ("MainMenu", Scene);
        }
    }
}
