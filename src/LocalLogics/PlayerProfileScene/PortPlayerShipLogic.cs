/*
 * Rebuilds the player's ship model under SpawnRoot from the current profile: old children are
 * destroyed, then a hull is spawned, its sail is set and a cannon is placed in the hull's cannon
 * slot.
 */
namespace Client.LocalLogics.PlayerProfileScene
{
    using BattleScene;
    using Client.Common;
    using LeopotamGroup.Common;
    using UnityEngine;

    internal sealed class PortPlayerShipLogic : MonoBehaviour
    {
        public Transform SpawnRoot;
        
        public void Respawn()
        {
            if (SpawnRoot != null)
            {
                foreach (Transform t in SpawnRoot)
                {
                    Destroy(t.gameObject);
                }

                // Nothing is spawned before the player manager exists or while no profile is
                // loaded, so the root is left empty.
                if (UnitySingleton<PlayerManager>.IsInstanceCreated() && UnitySingleton<PlayerManager>.Instance.Session.Profile != null)
                {
                    ShipHull hull = ShipManager.SpawnShipHull(UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship.HullID, SpawnRoot);
                    hull.SetSail(UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship.SailID);
                    ShipManager.SpawnShipCannon(UnitySingleton<PlayerManager>.Instance.Session.Profile.Ship.CannonID, 0, hull.Cannon);
                }
            }
        }
    }
}
