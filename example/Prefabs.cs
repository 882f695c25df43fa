/*
 * Builds placeholder prefabs in code and registers each with EngineLoop under a resource-style
 * path such as "Hulls/003". Each is built under an inactive root, so its components do not wake as
 * a prefab. The pooled effects and the list rows are also kept in static fields, which the Battle
 * and PlayerProfile scene builders read. Register must therefore run before those scenes are
 * built.
 */
using System;
using Client.Common;
using Client.LocalLogics.BattleScene;
using Client.LocalLogics.PlayerProfileScene;
using LeopotamGroup.Pooling;
using UnityEngine;
using static Host.Build;

namespace Host {
    /// <summary>
    /// Blank placeholder prefabs: the objects and fields the game's code reads, nothing drawn.
    /// </summary>
    static class Prefabs {
        /// <summary>
        /// Null until Register runs.
        /// </summary>
        public static LeaderBoardVisualItem LeaderBoardItem;
        public static LeaderBoardVisualItem LeaderBoardPlayerItem;
        public static AchievementVisualItem AchievementItem;
        public static GameObject Projectile;
        public static GameObject ShootFX;
        public static GameObject Splash;
        public static GameObject Explosion;

        /// <summary>Builds a prefab under an inactive root and registers it as an asset.</summary>
        static GameObject Prefab (string path, Action<GameObject> build) {
            // The object is named after the path's last segment: "Hulls/007" becomes "007", and a
            // path without '/' keeps its whole text.
            var go = Root (path.Substring (path.LastIndexOf ('/') + 1));
            build (go);
            EngineLoop.RegisterPrefab (path, go);
            return go;
        }

        /// <summary>Registers every prefab.</summary>
        public static void Register () {
            for (var i = 0; i < ShipHull.HullCount; i++) {
                // One hull prefab an index, zero-padded to three digits: index 7 registers
                // "Hulls/007".
                Prefab (string.Format ("Hulls/{0:D3}", i), Hull);
            }
            for (var i = 0; i < ShipCannon.CannonCount; i++) {
                // The muzzle sits one unit forward of the cannon along local z.
                Prefab (string.Format ("Cannons/{0:D3}", i), go => go.AddComponent<ShipCannon> ().Muzzle = Obj (go, "Muzzle", 0f, 0f, 1f).transform);
            }
            // Registered with nothing on it.
            Prefab ("BattleScene/HullFire", go => { });
            Projectile = Prefab ("BattleScene/Projectile", go => {
                go.AddComponent<ShipProjectile> ();
                go.AddComponent<PoolObject> ();
            });
            ShootFX = Prefab ("BattleScene/ShootFX", go => go.AddComponent<PoolObject> ());
            Splash = Prefab ("BattleScene/Splash", go => go.AddComponent<PoolObject> ());
            Explosion = Prefab ("BattleScene/Explosion", go => go.AddComponent<PoolObject> ());
            // Both leaderboard rows come from the same builder and differ only in path.
            LeaderBoardItem = Prefab ("PlayerProfile/LeaderBoardItem", LeaderBoardRow).GetComponent<LeaderBoardVisualItem> ();
            LeaderBoardPlayerItem = Prefab ("PlayerProfile/LeaderBoardPlayerItem", LeaderBoardRow).GetComponent<LeaderBoardVisualItem> ();
            AchievementItem = Prefab ("PlayerProfile/AchievementItem", AchievementRow).GetComponent<AchievementVisualItem> ();
        }

        /// <summary>A hull: a Ship-layer collider the size of a ship, a cannon mount, a sail, a mast and six fire places.</summary>
        static void Hull (GameObject go) {
            go.layer = Layers.Ship;
            // A box 3 by 3 wide and 8 long along z.
            go.AddComponent<BoxCollider> ().size = new Vector3 (3f, 3f, 8f);
            var hull = go.AddComponent<ShipHull> ();
            hull.Cannon = Obj (go, "CannonMount", 0f, 1.5f, 0f).transform;
            hull.Sails = new[] { Obj (go, "Sail", 0f, 4f, 0f).AddComponent<MeshRenderer> () };
            hull.Masts = new[] { Obj (go, "Mast", 0f, 3f, 0f) };
            hull.FirePlaces = new GameObject[6];
            for (var i = 0; i < hull.FirePlaces.Length; i++) {
                // The six fire places run along the hull at height 1.5, at z = i − 2.5: from −2.5
                // for i = 0 to 2.5 for i = 5, one unit apart.
                hull.FirePlaces[i] = Obj (go, "FirePlace" + i, 0f, 1.5f, i - 2.5f);
            }
        }

        /// <summary>
        /// Public fields, assigned directly.
        /// </summary>
        static void LeaderBoardRow (GameObject go) {
            var item = go.AddComponent<LeaderBoardVisualItem> ();
            item.Background = Add<UISprite> (go, "Background");
            item.Order = Label (go, "Order");
            item.CupIcon = Add<UISprite> (go, "Cup");
            item.Name = Label (go, "Name");
            item.Level = Label (go, "Level");
            item.Score = Label (go, "Score");
        }

        static void AchievementRow (GameObject go) {
            var item = go.AddComponent<AchievementVisualItem> ();
            // Private fields are set by exact name through Build.Set. A name that matches no field
            // throws MissingFieldException during Register.
            Set (item, "_back", Add<UISprite> (go, "Back"));
            Set (item, "_title", Label (go, "Title"));
            Set (item, "_desc", Label (go, "Desc"));
            // Money icon first, then gem icon.
            Set (item, "_currencyIcons", new[] { Obj (go, "MoneyIcon"), Obj (go, "GemIcon") });
            Set (item, "_rewardValue", Label (go, "Reward"));
            Set (item, "_stars", new[] { Add<UISprite> (go, "Star1"), Add<UISprite> (go, "Star2"), Add<UISprite> (go, "Star3") });
            Set (item, "_progress", Label (go, "Progress"));
            Set (item, "_getRewardBtn", Button (go, "GetReward"));
        }
    }
}
