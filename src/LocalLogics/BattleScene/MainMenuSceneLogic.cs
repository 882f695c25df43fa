/*
 * Runs the main menu scene's login flow. It picks which menu panel to show from the saved
 * credentials, starts either quick play or a social sign-in in an embedded web view, and then
 * chains asynchronous network calls before opening the player profile screen. Button handlers set
 * _authType and call ProcessAuthorization. Social sign-ins resume in OnWebViewLoadUrl and
 * OnAuthorizationCompleted, while quick play goes straight to TryToConnect. TryToConnect and
 * stages 2 to 5 each start the next step from the previous callback, and each failure ends in
 * OnClosedByUser. Globals.IsUILocked blocks the buttons while a request runs, and
 * _mergeLogin/_mergePass hold the previous credentials so they can be merged on success or put
 * back on failure.
 */
namespace Client.LocalLogics.BattleScene {
    using System;
    using System.Text.RegularExpressions;
    using Client.Common;
    using LeopotamGroup.Analytics;
    using LeopotamGroup.Common;
    using LeopotamGroup.FX;
    using LeopotamGroup.Network;
    using LeopotamGroup.NguiExtensions;
    using LeopotamGroup.Notifications;
    using LeopotamGroup.Serialization;
    using LeopotamGroup.Tutorials;
    using UnityEngine;

    /// <summary>
    /// Apply main menu entities. Should be applied at 'MainMenu' scene.
    /// </summary>
    [RequireComponent (typeof (MenuSelector))]
    sealed class MainMenuSceneLogic : MonoBehaviour {
        #region Fields set at Unity Editor
        /// <summary>
        /// Version label.
        /// </summary>
        [SerializeField]
        UILabel _version;

        /// <summary>
        /// Error label.
        /// </summary>
        [SerializeField]
        UILabel _error;

        /// <summary>
        /// Language selector object.
        /// </summary>
        [SerializeField]
        GameObject _langSelector;
        #endregion

        /// <summary>
        /// Menu selector communicator.
        /// </summary>
        MenuSelector _menuSelector;

        /// <summary>
        /// Credentials saved for merged accounts.
        /// </summary>
        string _mergeLogin;

        /// <summary>
        /// Credentials saved for merged accounts.
        /// </summary>
        string _mergePass;

        /// <summary>
        /// Selected authorization type.
        /// </summary>
        string _authType;



        /// <summary>
        /// Subscribes to web view page loads and user closes while this component is enabled;
        /// OnDisable removes the same two handlers.
        /// </summary>
        void OnEnable () {
            WebViewManager.Instance.OnLoadUrl += OnWebViewLoadUrl;
            WebViewManager.Instance.OnClosedByUser += OnWebViewClosedByUser;
        }

        void OnDisable () {
            // Unsubscribes only when the web view manager reports an existing instance.
            if (WebViewManager.IsInstanceCreated ()) {
                WebViewManager.Instance.OnLoadUrl -= OnWebViewLoadUrl;
                WebViewManager.Instance.OnClosedByUser -= OnWebViewClosedByUser;
            }
        }

        /// <summary>
        /// Order matters: the menu selector must be cached before ShowMainMenu uses it. The screen
        /// is set fully faded (1) while the web view is hidden, IAP is validated and the menu and
        /// version label are set up, and only then fades to clear over 0.5 seconds.
        /// </summary>
        void Start () {
            _menuSelector = GetComponent<MenuSelector> ();
            FadeManager.Instance.SetFade (1f);
            SetError (null);
            WebViewManager.Instance.Show (false);
            IapManager.Instance.Validate ();
            _langSelector.SetActive (true);
            ShowMainMenu ();
            _version.text = string.Format ("v{0}", BuildInfo.Instance.AppVersion);
            FadeManager.Instance.StartFadeTo (0f, 0.5f);
            GoogleAnalyticsManager.Instance.TrackScreen ();
        }

        void ShowMainMenu () {
            // Dropping the pending merge credentials here means any return to the menu abandons a
            // merge that has not finished.
            _mergeLogin = _mergePass = null;
            // Item 1 (continue panel) is shown only when both a login and a password are saved;
            // otherwise item 0 is the fresh-start panel.
            if (!string.IsNullOrEmpty (PlayerManager.Instance.Settings.Login) &&
                !string.IsNullOrEmpty (PlayerManager.Instance.Settings.Password)) {
                _menuSelector.ShowItem (1);
                var trItem = _menuSelector.Items[_menuSelector.CurrentItem].transform;
                trItem.GetChild (0).gameObject.SetActive (true);
                // Child 0 of the panel is always visible; children from index 1 on are visible
                // only for a temporary account.
                for (int i = 1, iMax = trItem.childCount; i < iMax; i++) {
                    trItem.GetChild (i).gameObject.SetActive (PlayerManager.Instance.Settings.IsTempAccount);
                }
                // Repositions the grid so that only the active children are laid out, with no gaps
                // left by hidden ones.
                trItem.GetComponent<UIGrid> ().Reposition ();
            } else {
                _menuSelector.ShowItem (0);
            }
        }

        /// <summary>
        /// A null or empty value hides the label; any other value is a localization key, shown
        /// localized with RTL fixing and cleared after 4 seconds.
        /// </summary>
        void SetError (string err) {
            if (string.IsNullOrEmpty (err)) {
                _error.gameObject.SetActive (false);
            } else {
                _error.gameObject.SetActive (true);
                _error.text = Localization.Get (err).FixRtl ();
                // Invoke looks up OnEndError by its name string, so renaming that method silently
                // stops errors from clearing.
                Invoke ("OnEndError", 4f);
            }
        }

        /// <summary>
        /// Error paths leave the menu hidden, so this timed callback both hides the error and
        /// brings the main menu back.
        /// </summary>
        void OnEndError () {
            SetError (null);
            ShowMainMenu ();
        }

        /// <summary>
        /// Names longer than 25 characters become the first 22 plus "...", exactly 25 in all; for
        /// example a 30-character name becomes 22 + 3 = 25. Null or shorter names come back
        /// unchanged.
        /// </summary>
        string ClipUserName (string userName) {
            if (userName != null && userName.Length > 25) {
                return userName.Substring (0, 22) + "...";
            }
            return userName;

        }

        /// <summary>
        /// Hides every menu item (-1), locks the UI and shows the loading indicator before
        /// branching on _authType. Social types open the web view at the service's start page and
        /// continue in OnWebViewLoadUrl. Quick play connects directly or first creates a temporary
        /// account. Any other value fails at once and unlocks.
        /// </summary>
        void ProcessAuthorization () {
            _menuSelector.ShowItem (-1);
            Globals.IsUILocked = true;
            LoadingIndicator.Instance.Show (true);
            switch (_authType) {
                case "facebook": {
                        WebViewManager.Instance.Show (true);
                        WebViewManager.Instance.LoadUrl ("http://pg.example:5000/socials/facebook");
                    }
                    break;
                case "twitter": {
                        WebViewManager.Instance.Show (true);
                        WebViewManager.Instance.LoadUrl ("http://pg.example:5000/socials/twitter");
                    }
                    break;
                case "quickplay": {
                        // A new temporary account is requested when the login or password is
                        // missing or the saved account is not temporary; saved temporary
                        // credentials are reused as they are.
                        if (string.IsNullOrEmpty (PlayerManager.Instance.Settings.Login) ||
                            string.IsNullOrEmpty (PlayerManager.Instance.Settings.Password) ||
                            !PlayerManager.Instance.Settings.IsTempAccount) {
                            NetworkManager.Instance.CreateTempAccount ((err, rawContent) => {
                                // The UI is unlocked before the result is checked; SetError with a
                                // null error just hides the label.
                                Globals.IsUILocked = false;
                                LoadingIndicator.Instance.Show (false);
                                SetError (err);
                                if (err != null) {
                                    return;
                                }
                                try {
                                    // Sender becomes the login, Payload the password and Target,
                                    // or Sender when Target is null, the display name. They are
                                    // saved before connecting. A parse failure, or an exception
                                    // thrown synchronously from TryToConnect, reports an unknown
                                    // error.
                                    var result = JsonSerialization.Deserialize<NetworkMessage> (rawContent);
                                    PlayerManager.Instance.Settings.Login = result.Sender;
                                    PlayerManager.Instance.Settings.Password = result.Payload;
                                    PlayerManager.Instance.Session.PlayerFriendlyName = ClipUserName (result.Target ?? result.Sender);
                                    PlayerManager.Instance.Settings.IsTempAccount = true;
                                    PlayerManager.Instance.SavePreferences ();
                                    TryToConnect ();
                                } catch {
                                    SetError ("network.unknown-error");
                                }
                            });
                        } else {
                            TryToConnect ();
                        }
                    }
                    break;
                default: {
                        // Reached, for example, when OnContinuePressed derives an auth type from a
                        // login prefix that matches none of the cases.
                        SetError ("network.unknown-error");
                        Globals.IsUILocked = false;
                        LoadingIndicator.Instance.Show (false);
                    }
                    break;
            }
        }

        void OnAuthorizationCompleted (string rawContent) {
            // Keeps the first span that starts with '{' and a non-'}' character and runs to the
            // last '}' on that line, since '.' does not cross a newline. This strips the page
            // markup around the JSON.
            rawContent = Regex.Match (rawContent, @"\{[^\}].*\}").Value;
            WebViewManager.Instance.Show (false);
            SetError (null);
            try {
                var result = JsonSerialization.Deserialize<NetworkMessage> (rawContent);
                // An error message from the server ends the flow with the server's error key.
                if (result.IsError) {
                    OnClosedByUser (result.Error);
                    return;
                }
                // saving credentials:
                _mergeLogin = PlayerManager.Instance.Settings.Login;
                _mergePass = PlayerManager.Instance.Settings.Password;
                // setting new settings:
                PlayerManager.Instance.Settings.Login = result.Sender;
                PlayerManager.Instance.Settings.Password = result.Payload;
                PlayerManager.Instance.Session.PlayerFriendlyName = ClipUserName (result.Target ?? result.Sender);
                // These new credentials are not saved here; preferences are saved in stage 5,
                // after connection, purchases and merge have succeeded.
                PlayerManager.Instance.Settings.IsTempAccount = false;
                TryToConnect ();
            } catch {
                // Any parse failure is reported as invalid credentials.
                OnClosedByUser ("network.invalid-credentials");
            }
        }

        void TryToConnect () {
            // A missing display name falls back to the clipped login.
            if (string.IsNullOrEmpty (PlayerManager.Instance.Session.PlayerFriendlyName)) {
                PlayerManager.Instance.Session.PlayerFriendlyName = ClipUserName (PlayerManager.Instance.Settings.Login);
            }
            // Each failure along this chain restores the stashed credentials before ending with
            // the error.
            NetworkManager.Instance.GetEntryPoint ("http://pg.example:5000", (epErr, epData) => {
                if (epErr != null) {
                    RestoreMergeAccount ();
                    OnClosedByUser (epErr);
                    return;
                }
                // connect to network service:
                PlayerManager.Instance.Session.LastEntryPointAddress = epData;
                NetworkManager.Instance.Connect (
                    PlayerManager.Instance.Session.LastEntryPointAddress,
                    PlayerManager.Instance.Settings.Login,
                    PlayerManager.Instance.Settings.Password,
                    (conErr, conData) => {
                        if (conErr != null) {
                            RestoreMergeAccount ();
                            OnClosedByUser (conErr);
                            return;
                        }
                        // Gems bought locally are uploaded before anything else. The local count
                        // is reduced by the same amount only after the server accepts them, so a
                        // failed upload keeps them for the next login; for example 3 held gems go
                        // to PurchaseGems(3) and then ChangeItemAmount(-3), leaving 0.
                        int resAmount = IapManager.Instance.GetItemAmount ("com.galsaren.piratesgulf.gem.coin");
                        if (resAmount > 0) {
                            NetworkManager.Instance.PurchaseGems (resAmount, (gemErr, gemData) => {
                                if (gemErr != null) {
                                    RestoreMergeAccount ();
                                    PlayerManager.Instance.Session.Profile = null;
                                    OnClosedByUser (gemErr);
                                    return;
                                }
                                IapManager.Instance.ChangeItemAmount ("com.galsaren.piratesgulf.gem.coin", -resAmount);
                                TryToConnectStage2 ();
                            });
                        } else {
                            TryToConnectStage2 ();
                        }
                    });
            });
        }

        /// <summary>
        /// Rum purchases are sent as two flags, one per kind held. Each local amount is cleared
        /// only when positive and only after success. The purchase response is parsed as the
        /// profile, so GetProfile is called only when there is nothing to upload.
        /// </summary>
        void TryToConnectStage2 () {
            // upload rum to server:
            int rum2xAmount = IapManager.Instance.GetItemAmount ("com.galsaren.piratesgulf.rum2x.coin");
            int rum4xAmount = IapManager.Instance.GetItemAmount ("com.galsaren.piratesgulf.rum4x.coin");
            if (rum2xAmount > 0 || rum4xAmount > 0) {
                NetworkManager.Instance.PurchaseRums (rum2xAmount > 0, rum4xAmount > 0, (rumErr, rumData) => {
                    if (rumErr != null) {
                        PlayerManager.Instance.Session.Profile = null;
                        OnClosedByUser (rumErr);
                        return;
                    }
                    if (rum2xAmount > 0) {
                        IapManager.Instance.ChangeItemAmount ("com.galsaren.piratesgulf.rum2x.coin", -rum2xAmount);
                    }
                    if (rum4xAmount > 0) {
                        IapManager.Instance.ChangeItemAmount ("com.galsaren.piratesgulf.rum4x.coin", -rum4xAmount);
                    }
                    PlayerManager.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile> (rumData);
                    TryToConnectStage3 ();
                });
            } else {
                NetworkManager.Instance.GetProfile ((profErr, profData) => {
                    // Empty profile data counts as a failure even with a null error;
                    // OnClosedByUser then shows the menu without an error message.
                    if (profErr != null || string.IsNullOrEmpty (profData)) {
                        PlayerManager.Instance.Session.Profile = null;
                        OnClosedByUser (profErr);
                        return;
                    }
                    PlayerManager.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile> (profData);
                    TryToConnectStage3 ();
                });
            }
        }

        void TryToConnectStage3 () {
            // A merge runs only when both stashed values are present. On failure the old
            // credentials are restored, the connection is dropped and an unknown error is shown.
            if (!string.IsNullOrEmpty (_mergeLogin) && !string.IsNullOrEmpty (_mergePass)) {
                NetworkManager.Instance.MergeAccount (_mergeLogin, _mergePass, (mergeErr, mergeData) => {
                    if (mergeErr != null) {
                        RestoreMergeAccount ();
                        NetworkManager.Instance.Disconnect ("network.unknown-error");
                        OnClosedByUser ("network.unknown-error");
                        return;
                    }
                    // Cleared after a successful merge so that later failures no longer restore
                    // the old account.
                    _mergeLogin = null;
                    _mergePass = null;
                    PlayerManager.Instance.Settings.IsTempAccount = false;
                    // execute next request.
                    TryToConnectStage4 ();
                });
            } else {
                // execute next request.
                TryToConnectStage4 ();
            }
        }

        void TryToConnectStage4 () {
            NetworkManager.Instance.GetServerTime ((timeErr, timeData) => {
                if (timeErr != null) {
                    PlayerManager.Instance.Session.Profile = null;
                    OnClosedByUser (timeErr);
                    return;
                }
                // The server time is read as Unix milliseconds; for example "1000" gives
                // 1970-01-01 00:00:01 UTC.
                PlayerManager.Instance.Session.LastNetworkTime = new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds (long.Parse (timeData));
                TryToConnectStage5 ();
            });
        }

        void TryToConnectStage5 () {
            // Credentials are persisted here, once connection, purchases and merge have all
            // succeeded.
            PlayerManager.Instance.SavePreferences ();
            // Fetches the profile again and replaces any profile set in stage 2; a parse failure
            // disconnects before reporting.
            NetworkManager.Instance.GetProfile ((profErr, profData) => {
                if (profErr != null) {
                    RestoreMergeAccount ();
                    PlayerManager.Instance.Session.Profile = null;
                    OnClosedByUser (profErr);
                    return;
                }
                try {
                    PlayerManager.Instance.Session.Profile = JsonSerialization.Deserialize<PlayerProfile> (profData);
                } catch {
                    RestoreMergeAccount ();
                    NetworkManager.Instance.Disconnect ("network.unknown-error");
                    OnClosedByUser ("network.unknown-error");
                    return;
                }
                // clear tutorial data if not passed.
                if (!PlayerManager.Instance.Session.IsTutorialPassed) {
                    TutorialManager.Instance.ClearAllData (false);
                }
                // tracking.
                string tracking;
                // Maps the auth type to an analytics label; any other value is tracked as
                // "Unknown".
                switch (_authType) {
                    case "facebook": {
                            tracking = "Facebook";
                        }
                        break;
                    case "twitter": {
                            tracking = "Twitter";
                        }
                        break;
                    case "quickplay": {
                            tracking = "QuickPlay";
                        }
                        break;
                    default: {
                            tracking = "Unknown";
                        }
                        break;
                }
                GoogleAnalyticsManager.Instance.TrackEvent ("Login", tracking);
                // This unlocks the UI and shows the menu, so the next line hides the menu again
                // before navigating away.
                OnClosedByUser (null);
                _menuSelector.ShowItem (-1);
                TutorialManager.Instance.ClearAllData (false);
                ScreenManager.Instance.NavigateTo ("PlayerProfile");
            });
        }

        /// <summary>
        /// Forgets the auth type, the pending merge and the saved credentials, setting them to
        /// empty strings. Preferences are not saved here, so the stored values change only when
        /// stage 5 saves.
        /// </summary>
        void CleanupSettings () {
            _authType = null;
            _mergeLogin = _mergePass = null;
            PlayerManager.Instance.Settings.Login = string.Empty;
            PlayerManager.Instance.Settings.Password = string.Empty;
            PlayerManager.Instance.Settings.IsTempAccount = false;
        }

        void RestoreMergeAccount () {
            // Runs only when both stashed values exist. It marks the restored account as temporary
            // and then clears the stash, so a second call does nothing.
            if (!string.IsNullOrEmpty (_mergeLogin) && !string.IsNullOrEmpty (_mergePass)) {
                PlayerManager.Instance.Settings.Login = _mergeLogin;
                PlayerManager.Instance.Settings.Password = _mergePass;
                PlayerManager.Instance.Settings.IsTempAccount = true;
                _mergeLogin = null;
                _mergePass = null;
            }
        }

        void OnWebViewClosedByUser () {
            // Closing the web view counts as a cancel with no error message.
            OnClosedByUser (null);
        }

        /// <summary>
        /// Every path ends here: unlock, hide the indicator and the web view. With an error the
        /// menu stays hidden until OnEndError; without one the menu is shown right away.
        /// </summary>
        void OnClosedByUser (string err) {
            Globals.IsUILocked = false;
            LoadingIndicator.Instance.Show (false);
            WebViewManager.Instance.Show (false);
            SetError (err);
            if (string.IsNullOrEmpty (err)) {
                ShowMainMenu ();
            }
        }

        /// <summary>
        /// Called for each page the web view loads. A load error ends with an unknown error;
        /// otherwise the loading indicator is hidden while the user interacts with the page.
        /// </summary>
        void OnWebViewLoadUrl (string error, string data) {
            if (error != null) {
                OnClosedByUser ("network.unknown-error");
                return;
            }
            LoadingIndicator.Instance.Show (false);
            // strip params and converting to lower-case.
            data = data.Split (new [] { '?' }) [0].ToLowerInvariant ();
            bool goodResult = false;
            switch (data) {
                case "http://pg.example:5000/socials/facebook/valid":
                case "http://pg.example:5000/socials/twitter/valid": {
                        // On the success pages the page content is fetched and handed to
                        // OnAuthorizationCompleted, which parses the credentials.
                        WebViewManager.Instance.GetContent (OnAuthorizationCompleted);
                        goodResult = true;
                    }
                    break;
                // fail.
                case "http://pg.example:5000/socials/facebook/invalid":
                case "http://pg.example:5000/socials/twitter/invalid": {
                        goodResult = false;
                    }
                    break;
                // login page loaded first time.
                case "http://pg.example:5000/socials/facebook":
                case "http://pg.example:5000/socials/twitter": {
                        goodResult = true;
                    }
                    break;
            }
            // Pages that the social services' own sign-in and OAuth steps pass through are also
            // accepted; the patterns allow any facebook.com subdomain.
            goodResult |= data == "https://api.twitter.com/oauth/authenticate";
            goodResult |= Regex.IsMatch (data, @"https://\w+\.facebook\.com/.+/dialog/oauth");
            // show url before dialog (oauth).
            goodResult |= Regex.IsMatch (data, @"https://\w+\.facebook\.com/login");
            // invalid url.
            if (!goodResult) {
                OnClosedByUser ("network.invalid-credentials");
            }
        }

        public void OnBackPressed () {
            // Quits only when no request holds the UI lock.
            if (!Globals.IsUILocked) {
                Application.Quit ();
            }
        }

        public void OnQuickPlayPressed () {
            if (!Globals.IsUILocked) {
                _authType = "quickplay";
                ProcessAuthorization ();
            }
        }

        public void OnRestoreFBPressed () {
            if (!Globals.IsUILocked) {
                CleanupSettings ();
                _authType = "facebook";
                ProcessAuthorization ();
            }
        }

        public void OnRestoreTWPressed () {
            if (!Globals.IsUILocked) {
                CleanupSettings ();
                _authType = "twitter";
                ProcessAuthorization ();
            }
        }

        public void OnContinuePressed () {
            if (!Globals.IsUILocked) {
                // A temporary account reuses the quick play path. Otherwise the auth type is the
                // login text before the first '-', lowercased; for example "Facebook-123" gives
                // "facebook".
                if (PlayerManager.Instance.Settings.IsTempAccount) {
                    // As temporary account. QuickPlay.
                    OnQuickPlayPressed ();
                } else {
                    // As attached one.
                    // parse auth type.
                    _authType = PlayerManager.Instance.Settings.Login.Split (new[] { '-' }) [0].ToLowerInvariant ();
                    // cleanup name:password.
                    PlayerManager.Instance.Settings.Login = null;
                    // The saved credentials are cleared, to null, so the social sign-in starts
                    // without a previous account and no merge is stashed from them.
                    PlayerManager.Instance.Settings.Password = null;
                    // start auth.
                    ProcessAuthorization ();
                }
            }
        }

        public void OnSocialPressed () {
            if (!Globals.IsUILocked) {
                // The auth type is the pressed button's GameObject name, lowercased, so buttons
                // must be named to match a case in ProcessAuthorization.
                _authType = UIButton.current.gameObject.name.ToLowerInvariant ();
                ProcessAuthorization ();
            }
        }

        public void OnLangPressed () {
            if (!Globals.IsUILocked) {
                // The pressed button's GameObject name is used directly as the language name.
                Localization.language = UIButton.current.gameObject.name;
            }
        }
    }
}
