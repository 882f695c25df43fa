/*
 * Activates one GameObject from Items by index, deactivates all the others, and records the chosen
 * index.
 */
using UnityEngine;

namespace Client.Common {
    /// <summary>
    /// Simple switcher for menus.
    /// </summary>
    sealed class MenuSelector : MonoBehaviour {
        public GameObject[] Items;

        public int CurrentItem { get; private set; }

        /// <summary>
        /// An index outside Items deactivates all of them but is still stored in CurrentItem.
        /// </summary>
        public void ShowItem (int menuID) {
            if (Items != null) {
                for (var i = 0; i < Items.Length; i++) {
                    Items[i].SetActive (i == menuID);
                }
            }
            CurrentItem = menuID;
        }
    }
}
