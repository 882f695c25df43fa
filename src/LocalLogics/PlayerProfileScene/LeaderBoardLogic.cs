/*
 * Rebuilds the leaderboard list. UpdateVisuals clears existing rows, locks the UI with a loading
 * indicator and requests the board from the server. On success the response, a serialized flat
 * string array, goes to FillData. FillData reads it in records of DataRecordSize fields and
 * creates one row per record.
 */
using Client.Common;
using LeopotamGroup.Common;
using LeopotamGroup.Network;
using LeopotamGroup.Notifications;
using LeopotamGroup.Serialization;
using UnityEngine;

namespace Client.LocalLogics.PlayerProfileScene
{
    /// <summary>
    /// Logic of leaderboard menu.
    /// </summary>
    sealed class LeaderBoardLogic : MonoBehaviour
    {
        public UIGrid ItemsRoot;

        public LeaderBoardVisualItem ItemPrefab;

        public LeaderBoardVisualItem PlayerItemPrefab;

        const int DataRecordSize = 4;

        /// <summary>
        /// Update items visuals.
        /// </summary>
        public void UpdateVisuals()
        {
            // Destroy takes effect at the end of the frame; the new rows are added later, in the
            // network callback.
            foreach (Transform t in ItemsRoot.transform)
            {
                Destroy(t.gameObject);
            }

            Globals.IsUILocked = true;
            UnitySingleton<LoadingIndicator>.Instance.Show(true);
            UnitySingleton<NetworkManager>.Instance.GetLeaderboard(
                delegate(string err, string data)
                    {
                        Globals.IsUILocked = false;
                        UnitySingleton<LoadingIndicator>.Instance.Show(false);
                        // On error no rows are filled, so the list stays empty.
                        if (err == null)
                        {
                            string[] parts = data.Deserialize<string[]>();
                            FillData(parts);
                        }
                    });
        }

        /// <summary>
        /// Fill menu from raw data.
        /// Each record = 4 parts (containing place, name, exp, score) -> total rows in data = count.
        /// </summary>
        /// <param name="parts">Data</param>
        void FillData(string[] parts)
        {
            LeaderBoardVisualItem item;
            Transform cachedTransform = ItemsRoot.transform;

            // Trailing fields that do not form a full record are ignored, e.g. 10 parts give 2
            // rows.
            for (int i = 0, count = parts.Length / DataRecordSize, index = 0; i < count; i++)
            {
                int place = int.Parse(parts[index]);
                // A place of 100 or more marks the player's own row, which uses the separate
                // prefab.
                item = Instantiate(place < 100 ? ItemPrefab : PlayerItemPrefab);
                item.Init(place, parts[index + 1], parts[index + 2], parts[index + 3]);
                item.transform.SetParent(cachedTransform, false);
                index += DataRecordSize;
            }

            ItemsRoot.Reposition();
        }
    }
}
