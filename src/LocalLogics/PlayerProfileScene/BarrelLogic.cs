/*
 * Handles taps on a once-a-day reward barrel. A tap outside the UI lock runs ProcessTap, which
 * locks the UI. ProcessTap then decides, from the profile's stored reward time and the last
 * network time, whether a reward is due. If it is, the reward is requested from the server, the
 * returned profile replaces the session's, and the bonus animation plays; otherwise the no-bonus
 * animation plays. OnRewardAnimation flies a UI tween from the barrel's screen position to a UI
 * target. On success it plays a sound and raises OnAnimationEnd, and in every case it releases the
 * lock.
 */
using System;
using System.Collections;
using Client.Common;
using LeopotamGroup.Analytics;
using LeopotamGroup.Common;
using LeopotamGroup.FX;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using UnityEngine;

namespace Client.LocalLogics.PlayerProfileScene
{
    /// <summary>
    /// Logic of the barrel.
    /// </summary>
    sealed class BarrelLogic : MonoBehaviour
    {
        /// <summary>
        /// Raised only after a successful reward animation.
        /// </summary>
        public event Action OnAnimationEnd = delegate { };

        [SerializeField]
        TweenPosition _animBonusTweener;

        [SerializeField]
        TweenPosition _animNoBonusTweener;

        [SerializeField]
        Transform _animSource;

        [SerializeField]
        Transform _animTarget;

        [SerializeField]
        AudioClip _fx;

        /// <summary>
        /// Unix epoch in UTC; BarrelRewardTime is parsed as milliseconds from this point.
        /// </summary>
        readonly DateTime _timeBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Cached string and parsed time, so the value is re-parsed only when the profile's string
        /// changes.
        /// </summary>
        string _cachedBarrelRewardStringTime;

        DateTime _cachedBarrelRewardDateTime;

        /// <summary>
        /// Process user tap on barrel.
        /// </summary>
        void ProcessTap()
        {
            Globals.IsUILocked = true;

            // Without a profile the tap is dropped and the lock released at once.
            if (UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
            {
                Globals.IsUILocked = false;
                return;
            }

            if (UnitySingleton<PlayerManager>.Instance.Session.Profile.BarrelRewardTime != _cachedBarrelRewardStringTime)
            {
                _cachedBarrelRewardStringTime = UnitySingleton<PlayerManager>.Instance.Session.Profile.BarrelRewardTime;
                _cachedBarrelRewardDateTime = _timeBase.AddMilliseconds(long.Parse(_cachedBarrelRewardStringTime));
            }

            // A reward is due when the last network time is after the stored time and falls on a
            // different day of the month.
            bool awardIsAvailable = (UnitySingleton<PlayerManager>.Instance.Session.LastNetworkTime - _cachedBarrelRewardDateTime).TotalMilliseconds > 0d
                                    && UnitySingleton<PlayerManager>.Instance.Session.LastNetworkTime.Day != _cachedBarrelRewardDateTime.Day;

            if (awardIsAvailable)
            {
                UnitySingleton<NetworkManager>.Instance.GetBarrelReward(
                    delegate(string err, string data)
                    {
                        // On an error or empty response the lock is released and no animation
                        // plays.
                        if (err != null || data == null)
                        {
                            Globals.IsUILocked = false;
                            return;
                        }

                        UnitySingleton<PlayerManager>.Instance.Session.Profile = data.Deserialize<PlayerProfile>();

                        StartCoroutine(OnRewardAnimation(_animBonusTweener, true));

                        UnitySingleton<GoogleAnalyticsManager>.Instance.TrackEvent("Barrel", "User tapped barrel");
                    });
            }
            else
            {
                StartCoroutine(OnRewardAnimation(_animNoBonusTweener, false));
            }
        }

        IEnumerator OnRewardAnimation(TweenPosition tweener, bool isSuccess)
        {
            if (tweener != null && _animSource != null && _animTarget != null)
            {
                // Maps the world-space barrel through the main camera into viewport space, then
                // into UI world space, then into the tweener parent's local space. z is cleared so
                // the tween stays in the UI plane.
                Camera uiCam = NGUITools.FindCameraForLayer(Layers.UI);
                Camera worldCam = Camera.main;
                Vector3 start = worldCam.WorldToViewportPoint(_animSource.position);
                start = uiCam.ViewportToWorldPoint(start);
                start = tweener.cachedTransform.parent.InverseTransformPoint(start);
                start.z = 0f;
                Vector3 end = tweener.cachedTransform.parent.InverseTransformPoint(_animTarget.position);
                end.z = 0f;

                // Disabled before the endpoints change, then reset and replayed so each tap
                // restarts from the barrel.
                tweener.enabled = false;
                tweener.from = start;
                tweener.to = end;
                tweener.ResetToBeginning();
                tweener.gameObject.SetActive(true);
                tweener.PlayForward();
                // Waits for the full tween duration before hiding the flying object.
                yield return new WaitForSeconds(tweener.duration);
                tweener.gameObject.SetActive(false);

                if (isSuccess && _fx != null)
                {
                    UnitySingleton<SoundManager>.Instance.PlayFX(_fx, SoundFXChannel.Second, true);
                }
            }

            if (isSuccess)
            {
                OnAnimationEnd();
            }

            // Released at the end in every case, including when the tween parts are missing.
            Globals.IsUILocked = false;
        }

        public void OnBarrelPressed()
        {
            if (!Globals.IsUILocked)
            {
                ProcessTap();
            }
        }
    }
}
