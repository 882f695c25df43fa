/*
 * Runs the matchmaking screen. Start fades in and returns to the main menu if there is no
 * connection. Otherwise it updates rate-app counters, shows a random background and the first menu
 * item, and starts the spinning indicator. It then joins the matcher after a short delay and later
 * checks the connection once more. Network events are subscribed in OnEnable and OnDisable: a
 * dropped connection goes to the main menu, and a match fills the session with opponent data.
 * After a match, OnMatched starts two parallel coroutines. One shows the matched view with a sound
 * and a progress bar; the other plays the match sound, fades out and opens the battle.
 */
using Client.Common;
using LeopotamGroup.Analytics;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using System;
using System.Collections;
using UnityEngine;

namespace Client.LocalLogics.MatchingScene
{
    /// <summary>
    /// Logic of matching scene.
    /// </summary>
    [RequireComponent(typeof(MenuSelector))]
    sealed class MatchingSceneLogic : MonoBehaviour
    {
        /// <summary>
        /// Degrees per second about the z axis.
        /// </summary>
        const float IndicatorRotateSpeed = 40f;

        const float MatchingDelay = 1.5f;

        /// <summary>
        /// Resources path of the background; Random.Range with int arguments excludes the upper
        /// bound, so indices 0 to 2 are used.
        /// </summary>
        const string BackgroundsPath = "Matching/{0}";

        const int BackgroundAmount = 3;

        public Transform Indicator;
        public float SpringFXDelay = 1f;

        public UITexture Background;

        public float ProgressBarLoadingTime = 1f;

        /// <summary>
        /// Seconds after joining the matcher before the connection is checked again.
        /// </summary>
        const float WatchdogDelay = 5f;

        public UISlider ProgressBar;

        public UILabel[] Names;

        public AudioClip MatchFX;

        public AudioClip SpringFX;

        MenuSelector _menuSelector;

        /// <summary>
        /// OnEnable event.
        /// </summary>
        void OnEnable()
        {
            UnitySingleton<NetworkManager>.Instance.OnConnectionClosed += OnDisconnect;
            UnitySingleton<NetworkManager>.Instance.OnClientMatched += OnMatched;
        }

        /// <summary>
        /// OnDisable event.
        /// </summary>
        void OnDisable()
        {
            // Only unsubscribes while the network singleton still exists, since OnDisable can also
            // run during teardown.
            if (UnitySingleton<NetworkManager>.IsInstanceCreated())
            {
                UnitySingleton<NetworkManager>.Instance.OnConnectionClosed -= OnDisconnect;
                UnitySingleton<NetworkManager>.Instance.OnClientMatched -= OnMatched;
            }
        }

        void OnDisconnect(string reason)
        {
            RedirectToMainMenu();
        }

        /// <summary>
        /// Entry process.
        /// </summary>
        /// <returns>Coroutines support.</returns>
        IEnumerator Start()
        {
            _menuSelector = GetComponent<MenuSelector>();

            // Starts fully faded so nothing is visible before the first network update.
            UnitySingleton<FadeManager>.Instance.SetFade(1f, true);

            //Need at least one-frame delay, to wait first update from network manager.
            yield return null;

            if (!UnitySingleton<NetworkManager>.Instance.IsConnected)
            {
                RedirectToMainMenu();

                yield break;
            }

            UpdateRateAppStats();

            // Picks one of the BackgroundAmount textures at random for each visit.
            Background.mainTexture = Resources.Load<Texture2D>(string.Format(BackgroundsPath, UnityEngine.Random.Range(0, BackgroundAmount)));
            ProgressBar.gameObject.SetActive(false);

            _menuSelector.ShowItem(0);

            // Fades back in over half a second.
            UnitySingleton<FadeManager>.Instance.StartFadeTo(0f, 0.5f, null, null, true);

            UnitySingleton<GoogleAnalyticsManager>.Instance.TrackScreen();

            // The indicator spins on its own coroutine for the life of this object, independent of
            // the steps below.
            StartCoroutine(OnIndicatorRotate());

            yield return new WaitForSeconds(MatchingDelay);

            // The connection is checked again because it can drop during the wait.
            if (UnitySingleton<NetworkManager>.Instance.IsConnected)
            {
                UnitySingleton<NetworkManager>.Instance.JoinToMatcher();
            }

            //return to main menu after long matching.
            yield return new WaitForSeconds(WatchdogDelay);

            // Runs 6.5 seconds after the first frame (1.5 + 5). A client still connected stays on
            // this screen and keeps waiting for a match.
            if (!UnitySingleton<NetworkManager>.Instance.IsConnected)
            {
                RedirectToMainMenu();

                yield break;
            }
        }

        /// <summary>
        /// Process indicator rotation.
        /// </summary>
        /// <returns>Coroutines support.</returns>
        IEnumerator OnIndicatorRotate()
        {
            // Spins in alternating directions for random spans of 1 to 3 seconds. dir is flipped
            // before each span, so the first span turns with a negative angle. At 40 degrees per
            // second, a 2-second span turns about 80 degrees.
            float dir = 1f;

            while (true)
            {
                float endTime = UnityEngine.Random.Range(1f, 3f);
                dir = -dir;

                float t = 0f;
                while (t < endTime)
                {
                    yield return null;
                    Indicator.localRotation *= Quaternion.Euler(0f, 0f, IndicatorRotateSpeed * dir * Time.deltaTime);
                    t += Time.deltaTime;
                }
            }
        }

        /// <summary>
        /// Client matched.
        /// </summary>
        /// <param name="data">Serialized NetworkMessage instance.</param>
        void OnMatched(string data)
        {
            // A match that arrives after the connection dropped is discarded in favour of the main
            // menu.
            if (!UnitySingleton<NetworkManager>.Instance.IsConnected)
            {
                RedirectToMainMenu();

                return;
            }

            //NetworkMessage: ID = enemy exp; Sender = enemy ship; Payload = enemy friendly name.
            try
            {
                NetworkMessage rpc = data.Deserialize<NetworkMessage>();
                // A missing field is turned into an exception so it takes the same path as a
                // failed parse: leave the matcher and go to the profile.
                if (!rpc.ID.HasValue || rpc.Sender == null || rpc.Payload == null)
                {
                    throw new UnityException();
                }

                Names[0].text = UnitySingleton<PlayerManager>.Instance.Session.PlayerFriendlyName;
                Names[1].text = rpc.Payload;

                // Sender holds a nested serialized ShipConfig, which is parsed separately.
                UnitySingleton<PlayerManager>.Instance.Session.EnemyShip = rpc.Sender.Deserialize<ShipConfig>();
                UnitySingleton<PlayerManager>.Instance.Session.EnemyName = rpc.Payload;
                UnitySingleton<PlayerManager>.Instance.Session.EnemyExp = rpc.ID.Value;
            }
            catch (Exception)
            {
                RedirectToProfile();

                return;
            }

            StartCoroutine(OnSpringFX(SpringFXDelay));

            // The UI lock is set here and is not released in this class.
            Globals.IsUILocked = true;
            StartCoroutine(OnBattleStart());
        }

        /// <summary>
        /// Update visuals when matched.
        /// </summary>
        /// <returns>Coroutines support.</returns>
        IEnumerator OnSpringFX(float delay)
        {
            // With default values, the matched view appears at 0.5 s, the spring sound plays at
            // 1.5 s, and the bar appears at 2.5 s and fills by 3.5 s. Meanwhile OnBattleStart
            // begins its fade at 3 s.
            yield return new WaitForSeconds(0.5f);

            _menuSelector.ShowItem(1);

            yield return new WaitForSeconds(delay);

            UnitySingleton<SoundManager>.Instance.PlayFX(SpringFX, SoundFXChannel.Second, true);

            StartCoroutine(OnLoadingProgress(ProgressBarLoadingTime));
        }

        /// <summary>
        /// Create battle scene.
        /// </summary>
        /// <returns>Coroutines support.</returns>
        IEnumerator OnBattleStart()
        {
            UnitySingleton<SoundManager>.Instance.PlayFX(MatchFX, SoundFXChannel.First);

            // After three seconds, fades out over half a second and then opens the battle screen.
            yield return new WaitForSeconds(3f);
            // Fades to 1 like the other redirects; the battle scene fades back to 0 at its start.
            // Both FX channels stop before navigating so sounds do not carry over.
            UnitySingleton<FadeManager>.Instance.StartFadeTo(1f, 0.5f, delegate
                {
                    UnitySingleton<SoundManager>.Instance.StopFX(SoundFXChannel.First);
                    UnitySingleton<SoundManager>.Instance.StopFX(SoundFXChannel.Second);

                    UnitySingleton<ScreenManager>.Instance.NavigateTo("Battle");
                });
        }

        /// <summary>
        /// Progress bar animation.
        /// </summary>
        IEnumerator OnLoadingProgress(float time)
        {
            yield return new WaitForSeconds(1f);

            ProgressBar.value = 0f;
            ProgressBar.gameObject.SetActive(true);

            float t = 0f;
            while (t < 1f)
            {
                yield return null;

                // Progress is normalized by time, so a time of 2 fills the bar over two seconds.
                t += Time.deltaTime / time;
                ProgressBar.value = t;
            }

            // Snaps to exactly 1 because the last step usually overshoots.
            ProgressBar.value = 1f;
        }

        //Redirects methods.

        void RedirectToProfile()
        {
            // Leaves the matcher before fading out and opening the profile screen.
            UnitySingleton<NetworkManager>.Instance.LeaveMatcher();

            UnitySingleton<FadeManager>.Instance.StartFadeTo(1f, 0.5f, delegate
            {
                UnitySingleton<ScreenManager>.Instance.NavigateTo("PlayerProfile");
            });
        }

        void RedirectToMainMenu()
        {
            // Navigates at once, without the fade used by the other redirects.
            UnitySingleton<ScreenManager>.Instance.NavigateTo("MainMenu");
        }

        /// <summary>
        /// Required for Rate logic.
        /// </summary>
        void UpdateRateAppStats()
        {
            // Counts matchmaking visits toward rate-app prompts: one attempt per visit, up to
            // RateAttemptsPerDay a day. The day is counted in RatedDays once the daily limit is
            // reached. Counting stops when RatedDays reaches RateDays or the player chose never to
            // rate.
            if (UnitySingleton<PlayerManager>.Instance.Settings.IsNeverRateAgain
                || UnitySingleton<PlayerManager>.Instance.Settings.RatedDays >= PlayerManager.RateDays)
            {
                return;
            }

            // Today's date is encoded as an eight-digit yyyyMMdd integer, so days can be compared
            // with a plain inequality.
            int currDay = int.Parse(DateTime.UtcNow.ToString("yyyyMMdd"));

            if (UnitySingleton<PlayerManager>.Instance.Settings.LastRatedDay != currDay)
            {
                UnitySingleton<PlayerManager>.Instance.Settings.LastRatedDay = currDay;
                // The first visit of a new day resets the daily count to 1.
                UnitySingleton<PlayerManager>.Instance.Settings.RatedLastDayAttempts = 1;
            }
            else
            {
                // Later visits on the same day stop counting once the daily limit is reached, so
                // RatedDays rises at most once a day. For example, with a limit of 3, the third
                // visit raises RatedDays and the fourth returns here without saving.
                if (UnitySingleton<PlayerManager>.Instance.Settings.RatedLastDayAttempts
                     >= PlayerManager.RateAttemptsPerDay)
                {
                    return;
                }

                UnitySingleton<PlayerManager>.Instance.Settings.RatedLastDayAttempts++;
                if (UnitySingleton<PlayerManager>.Instance.Settings.RatedLastDayAttempts
                    >= PlayerManager.RateAttemptsPerDay)
                {
                    UnitySingleton<PlayerManager>.Instance.Settings.RatedDays++;
                }
            }

            // Only reached when a counter changed, so the preferences are saved only then.
            UnitySingleton<PlayerManager>.Instance.SavePreferences();
        }
    }
}
