/*
 * Shows the remaining time of the 2x and 4x rum boosters. A coroutine refreshes every 30 seconds.
 * Each refresh asks the server for its time and stores it in the session. It then compares that
 * time with the profile's booster end times, showing a countdown for each running booster and
 * hiding expired ones.
 */
namespace Client.LocalLogics.PlayerProfileScene
{
    using Client.Common;
    using LeopotamGroup.Common;
    using LeopotamGroup.Network;
    using LeopotamGroup.NguiExtensions;
    using System;
    using System.Collections;
    using UnityEngine;

    internal sealed class RumLogic : MonoBehaviour
    {
        public const string RumTimer = "booster.timer";

        /// <summary>
        /// Ром 2х и 4х.
        /// </summary>
        [SerializeField]
        private GameObject[] _rumItems;
        [SerializeField]
        private UILabel[] _rumItemTimers;

        /// <summary>
        /// Unix epoch. Server time and booster end times are counted in milliseconds from it.
        /// </summary>
        private readonly DateTime _timeBase = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private IEnumerator Start()
        {
            var waiter = new WaitForSeconds(30f);
            while (true)
            {
                UpdateVisuals();
                yield return waiter;
            }
        }

        public void UpdateVisuals()
        {
            // When offline or without a profile, both items are hidden and no server request is
            // made.
            if (!UnitySingleton<NetworkManager>.Instance.IsConnected || UnitySingleton<PlayerManager>.Instance.Session.Profile == null)
            {
                foreach (GameObject go in _rumItems)
                {
                    go.SetActive(false);
                }
                return;
            }

            UnitySingleton<NetworkManager>.Instance.GetServerTime((errTime, dataTime) =>
            {
                // On a server error nothing changes, so the items keep their last state until the
                // next 30-second tick.
                if (errTime == null)
                {
                    UnitySingleton<PlayerManager>.Instance.Session.LastNetworkTime = _timeBase.AddMilliseconds(long.Parse(dataTime));

                    long buff2x = long.Parse(UnitySingleton<PlayerManager>.Instance.Session.Profile.Rum2xEndTime);
                    long buff4x = long.Parse(UnitySingleton<PlayerManager>.Instance.Session.Profile.Rum4xEndTime);

                    // Example: an end time 3,660,000 ms after server time gives 1 h 1 min, so the
                    // timer text gets days 0, hours 1, minutes 1.
                    TimeSpan ts2x = _timeBase.AddMilliseconds(buff2x) - UnitySingleton<PlayerManager>.Instance.Session.LastNetworkTime;
                    TimeSpan ts4x = _timeBase.AddMilliseconds(buff4x) - UnitySingleton<PlayerManager>.Instance.Session.LastNetworkTime;

                    if (ts2x.TotalSeconds > 0)
                    {
                        // Index 0 pairs with the 2x end time and index 1 with the 4x one, so both
                        // arrays need at least two entries.
                        _rumItems[0].SetActive(true);
                        _rumItemTimers[0].text = UILocalize2.FixRtl(string.Format(Localization.Get(RumTimer), ts2x.Days, ts2x.Hours, ts2x.Minutes), false);
                    }
                    else
                    {
                        _rumItems[0].SetActive(false);
                    }

                    if (ts4x.TotalSeconds > 0)
                    {
                        _rumItems[1].SetActive(true);
                        _rumItemTimers[1].text = UILocalize2.FixRtl(string.Format(Localization.Get(RumTimer), ts4x.Days, ts4x.Hours, ts4x.Minutes), false);
                    }
                    else
                    {
                        _rumItems[1].SetActive(false);
                    }
                }
            });
        }
    }
}
