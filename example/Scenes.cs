/*
 * Registers a builder for each scene name with EngineLoop. Each builder makes an inactive root,
 * adds the scene's logic components, creates named child objects, and fills the components' fields
 * with them. Public fields are assigned directly; private ones go through Build.Set by exact name.
 * It activates the root only at the end, so the components start with their fields already filled.
 * Object names are what the tap, drag and slide commands target. PlayerProfile and Battle read
 * Prefabs fields, so Prefabs.Register must run before these scenes load.
 */
using Client.Common;
using Client.LocalLogics.BattleScene;
using Client.LocalLogics.MatchingScene;
using Client.LocalLogics.PlayerProfileScene;
using LeopotamGroup.Pooling;
using UnityEngine;
using UnityEngine.Events;
using static Host.Build;

namespace Host {
    /// <summary>
    /// One builder a scene: the objects whose fields the scene's components read, set and wired
    /// as the Inspector would, named for the commands. Each scene is built under an inactive root
    /// that is activated at the end.
    /// </summary>
    static class Scenes {
        /// <summary>Registers every scene.</summary>
        public static void Register () {
            // Names must match what LoadScene is given; GameHost.Start loads "MainMenu".
            EngineLoop.RegisterScene ("MainMenu", MainMenu);
            EngineLoop.RegisterScene ("PlayerProfile", PlayerProfile);
            EngineLoop.RegisterScene ("Matching", Matching);
            // Both battle scenes share one builder; only the root's name differs.
            EngineLoop.RegisterScene ("Battle", () => Battle ("Battle"));
            EngineLoop.RegisterScene ("TutorialBattle", () => Battle ("TutorialBattle"));
        }

        /// <summary>Two buttons named as the languages.</summary>
        static void Languages (GameObject parent, EventDelegate.Callback handler) {
            // Both buttons call the same handler; the English one shows its name, and the Russian
            // one shows a Cyrillic label.
            Button (parent, "English", handler);
            Button (parent, "Russian", handler, "Русский");
        }

        static void MainMenu () {
            var root = Root ("MainMenu");
            // The MenuSelector read below is not added by this builder, so it is expected to come
            // onto the root with this component.
            var logic = root.AddComponent<MainMenuSceneLogic> ();
            // The Login and SavedAccount groups repeat button names; tap reaches Login's first if
            // both are active.
            var login = Obj (root, "Login");
            Button (login, "QuickPlay", logic.OnQuickPlayPressed, key: "menu.quickplay");
            Button (login, "facebook", logic.OnSocialPressed, key: "menu.facebook");
            Button (login, "twitter", logic.OnSocialPressed, key: "menu.twitter");
            Button (login, "RestoreFB", logic.OnRestoreFBPressed, key: "menu.restore-fb");
            Button (login, "RestoreTW", logic.OnRestoreTWPressed, key: "menu.restore-tw");
            var saved = Obj (root, "SavedAccount");
            saved.AddComponent<UIGrid> ();
            Button (saved, "Continue", logic.OnContinuePressed, key: "menu.continue");
            Button (saved, "facebook", logic.OnSocialPressed, key: "menu.facebook");
            Button (saved, "twitter", logic.OnSocialPressed, key: "menu.twitter");
            Button (saved, "RestoreFB", logic.OnRestoreFBPressed, key: "menu.restore-fb");
            Button (saved, "RestoreTW", logic.OnRestoreTWPressed, key: "menu.restore-tw");
            // Items are given in this order: login group, then saved-account group.
            root.GetComponent<MenuSelector> ().Items = new[] { login, saved };
            var langs = Obj (root, "Languages");
            Languages (langs, logic.OnLangPressed);
            // The languages object itself goes into the selector field; its buttons are its
            // children.
            Set (logic, "_langSelector", langs);
            Set (logic, "_version", Label (root, "Version"));
            Set (logic, "_error", Label (root, "Error"));
            // Back hangs off the root, outside both groups, so it stays reachable whichever group
            // shows.
            Button (root, "Back", logic.OnBackPressed);
            root.SetActive (true);
        }

        static void PlayerProfile () {
            var root = Root ("PlayerProfile");
            // ShopLogic, BarrelLogic, RumLogic, AchievementLogic, MenuSelector and
            // PortPlayerShipLogic are read with GetComponent but not added here. They are expected
            // on the root once these three are added.
            var logic = root.AddComponent<PlayerProfileSceneLogic> ();
            var options = root.AddComponent<PortOptionsLogic> ();
            var board = root.AddComponent<LeaderBoardLogic> ();
            var shop = root.GetComponent<ShopLogic> ();
            var barrel = root.GetComponent<BarrelLogic> ();

            // Cameras: the main (3D) camera plays the intro; the UI camera is on the UI layer.
            var cam = Obj (root, "Main Camera", 0f, 3f, -10f);
            // The tag makes Camera.main return this camera.
            cam.tag = "MainCamera";
            logic.Camera3D = cam.AddComponent<Camera> ();
            // An Animator with no controller assigned.
            cam.AddComponent<Animator> ();
            var uiCam = Obj (root, "UICamera");
            uiCam.layer = Layers.UI;
            uiCam.AddComponent<Camera> ();

            // The 3D port: the player's ship, the barrel, the albatross and its waypoints.
            var env = Obj (root, "Environment");
            logic.Environment = env;
            root.GetComponent<PortPlayerShipLogic> ().SpawnRoot = Obj (env, "PlayerShip").transform;
            // The barrel's animation source sits at (3, 0, −2) inside the environment.
            Set (barrel, "_animSource", Obj (env, "BarrelModel", 3f, 0f, -2f).transform);
            var waypoints = Obj (env, "Waypoints");
            // Three waypoints at height 6; the albatross starts at the same height between them.
            Obj (waypoints, "Waypoint1", 10f, 6f, 10f);
            Obj (waypoints, "Waypoint2", -10f, 6f, 10f);
            Obj (waypoints, "Waypoint3", 0f, 6f, -5f);
            Obj (env, "Albatross", 0f, 6f, 0f).AddComponent<AlbatrosFlight> ().WaypointsRoot = waypoints.transform;
            Obj (root, "EnvironmentSounds").AddComponent<EnvironmentSounds> ().GullFX = Clip ("Sounds/Gull");
            logic.BluredBackground = Obj (root, "BluredBackground");
            logic.CameraShopPreview = Obj (root, "CameraShopPreview");
            // PreviewRoot must be set here, before Shop runs, because Shop hands it to the drag
            // rotator.
            shop.PreviewRoot = Obj (logic.CameraShopPreview, "PreviewRoot", 0f, 0f, 10f).transform;

            var ui = Obj (root, "UI");
            ui.layer = Layers.UI;
            var top = Obj (ui, "TopStatusPanel");
            Set (logic, "_topStatusPanel", top);
            logic.PlayerName = Label (top, "PlayerName");
            logic.Level = Label (top, "Level");
            logic.Exp = Label (top, "Exp");
            logic.ExpSlider = Slider (top, "ExpSlider");
            logic.Money = Label (top, "Money");
            logic.Gems = Label (top, "Gems");
            Set (logic, "_achievementIcon", Obj (top, "AchievementIcon"));
            var rum2x = Obj (top, "Rum2xBooster");
            var rum4x = Obj (top, "Rum4xBooster");
            // The two arrays pair by index: the 2x booster with its timer label at 0, the 4x one
            // at 1.
            Set (root.GetComponent<RumLogic> (), "_rumItems", new[] { rum2x, rum4x });
            Set (root.GetComponent<RumLogic> (), "_rumItemTimers", new[] { Label (rum2x, "Rum2xTimer"), Label (rum4x, "Rum4xTimer") });
            // The barrel's target is the money label's transform, so its animation runs toward the
            // money label.
            Set (barrel, "_animTarget", logic.Money.transform);
            // Both tweeners sit on hidden objects.
            Set (barrel, "_animBonusTweener", Hidden (ui, "BarrelBonus").AddComponent<TweenPosition> ());
            Set (barrel, "_animNoBonusTweener", Hidden (ui, "BarrelNoBonus").AddComponent<TweenPosition> ());
            Set (barrel, "_fx", Clip ("Sounds/Coins"));

            // A new player's port shows no menu item: the tutorial's steps are tapped here.
            var tutorial = Obj (ui, "Tutorial");
            Button (tutorial, "TutorialFight", logic.OnTutorialFightPressed);
            Button (tutorial, "TutorialShop", logic.OnShopPressed);

            // Back acts on the shown item (as the device's back key would): logs out, or closes options, shop or leaderboard.
            Button (ui, "Back", logic.OnBackPressed);
            var profile = Hidden (ui, "ProfileMenu");
            Button (profile, "Fight", logic.OnFightPressed, key: "menu.fight");
            Button (profile, "Options", logic.OnOptionsPressed, key: "menu.options");
            Button (profile, "Shop", logic.OnShopPressed, key: "menu.shop");
            // No localization key here, so these labels show the button names.
            Button (profile, "LeaderBoard", logic.OnLeaderBoardPressed);
            Button (profile, "Achievements", logic.OnAchievementPressed);
            Button (profile, "Barrel", barrel.OnBarrelPressed);

            var optionsMenu = Hidden (ui, "OptionsMenu");
            Label (optionsMenu, "SoundLabel", key: "menu.sound");
            // Each slider field is a one-element array.
            Set (options, "_soundSliders", new[] { Slider (optionsMenu, "Sound", options.OnSoundValueChanged) });
            Label (optionsMenu, "MusicLabel", key: "menu.music");
            Set (options, "_musicSliders", new[] { Slider (optionsMenu, "Music", options.OnMusicValueChanged) });
            // The same two language buttons again, here calling the options handler.
            Languages (optionsMenu, options.OnLangPressed);
            Button (optionsMenu, "OptionsClose", logic.OnOptionClosePressed);

            var shopMenu = Hidden (ui, "ShopMenu");
            // Runs after PreviewRoot is assigned.
            Shop (shopMenu, shop);
            Button (shopMenu, "ShopClose", logic.OnShopClosePressed);

            var boardMenu = Hidden (ui, "LeaderBoardMenu");
            board.ItemsRoot = Add<UIGrid> (boardMenu, "LeaderBoardItems");
            // Read from Prefabs, so null unless Prefabs.Register has already run.
            board.ItemPrefab = Prefabs.LeaderBoardItem;
            board.PlayerItemPrefab = Prefabs.LeaderBoardPlayerItem;
            Button (boardMenu, "LeaderBoardClose", logic.OnLeaderBoardClosePressed);

            var rateMenu = Hidden (ui, "RateMenu");
            Button (rateMenu, "RateOK", logic.OnAppRateOKPressed);
            Button (rateMenu, "RateLater", logic.OnAppRateLaterPressed);
            Button (rateMenu, "RateNever", logic.OnAppRateNeverPressed);

            var achievementsMenu = Hidden (ui, "AchievementsMenu");
            var achievements = root.GetComponent<AchievementLogic> ();
            Set (achievements, "_itemsRoot", Add<UIGrid> (achievementsMenu, "AchievementItems"));
            // A private field set with the prefab's component, not its object.
            Set (achievements, "_itemPrefab", Prefabs.AchievementItem);
            Button (achievementsMenu, "AchievementsClose", logic.OnAchievementClosed);

            // Seven items in this order; a hidden "Empty" object fills the sixth place.
            root.GetComponent<MenuSelector> ().Items = new[] { profile, optionsMenu, shopMenu, boardMenu, rateMenu, Hidden (ui, "Empty"), achievementsMenu };
            root.SetActive (true);
        }

        /// <summary>The shop's views: hull, sail and cannon steppers with prices, muzzle and chamber rows, powerup rows, store buttons, and the drag area that turns the preview.</summary>
        static void Shop (GameObject menu, ShopLogic shop) {
            var hulls = Obj (menu, "Hulls");
            // Each stepper gets Prev and Next buttons, with no handlers wired here.
            shop.HullView = hulls.AddComponent<ShopHullPreview> ();
            shop.HullView.Prev = Button (hulls, "HullPrev");
            shop.HullView.Next = Button (hulls, "HullNext");
            shop.HullBuyWithMoneyBtn = Button (hulls, "HullBuyMoney");
            shop.HullBuyWithGemsBtn = Button (hulls, "HullBuyGems");
            // Each price label is the buy button's child "Label" that Build.Button made.
            // GetComponentInChildren with true also finds it while the menu is hidden.
            shop.HullView.BuyWithMoney = shop.HullBuyWithMoneyBtn.GetComponentInChildren<UILabel> (true);
            shop.HullView.BuyWithGems = shop.HullBuyWithGemsBtn.GetComponentInChildren<UILabel> (true);

            var sails = Obj (menu, "Sails");
            shop.SailPrev = Button (sails, "SailPrev");
            shop.SailNext = Button (sails, "SailNext");
            shop.SailBuyBtn = Button (sails, "SailBuy");
            // The sail price is the sail buy button's own label.
            shop.SailPrice = shop.SailBuyBtn.GetComponentInChildren<UILabel> (true);

            var cannons = Obj (menu, "Cannons");
            shop.CannonView = cannons.AddComponent<ShopCannonPreview> ();
            shop.CannonView.Prev = Button (cannons, "CannonPrev");
            shop.CannonView.Next = Button (cannons, "CannonNext");
            shop.CannonBuyWithMoneyBtn = Button (cannons, "CannonBuyMoney");
            shop.CannonBuyWithGemsBtn = Button (cannons, "CannonBuyGems");
            shop.CannonView.BuyWithMoney = shop.CannonBuyWithMoneyBtn.GetComponentInChildren<UILabel> (true);
            shop.CannonView.BuyWithGems = shop.CannonBuyWithGemsBtn.GetComponentInChildren<UILabel> (true);

            shop.MuzzleView = CannonPart (menu, "Muzzle");
            shop.ChamberView = CannonPart (menu, "Chamber");

            // Exactly five rows, Powerup0 to Powerup4. Their parts carry the row's prefix, as
            // "Powerup2BuyMoney", so every name stays unique for tap.
            shop.PowerupViews = new ShopPowerupVisualItem[5];
            for (var i = 0; i < shop.PowerupViews.Length; i++) {
                var name = "Powerup" + i;
                var row = Add<ShopPowerupVisualItem> (menu, name);
                row.Icon = Add<UITexture> (row.gameObject, name + "Icon");
                row.Level = Label (row.gameObject, name + "Level");
                row.Requirement = Label (row.gameObject, name + "Requirement");
                row.BuyWithMoneyBtn = Button (row.gameObject, name + "BuyMoney");
                row.BuyWithGemsBtn = Button (row.gameObject, name + "BuyGems");
                shop.PowerupViews[i] = row;
            }

            var store = Obj (menu, "Store");
            // Seven store buttons in this order, none with a handler wired here.
            shop.IapButtons = new[] {
                Button (store, "Rum2x"), Button (store, "Rum4x"), Button (store, "GemPack1"), Button (store, "GemPack2"),
                Button (store, "GemPack3"), Button (store, "GemPack4"), Button (store, "GemPack5")
            };
            shop.GemPurchaseFX = Clip ("Sounds/GemPurchase");
            shop.MoneyPurchaseFX = Clip ("Sounds/MoneyPurchase");

            var drag = Obj (menu, "ShopPreview");
            var rotate = drag.AddComponent<RotateOnDrag> ();
            rotate.Sender = drag;
            // This is the shop's PreviewRoot, assigned in PlayerProfile before Shop is called.
            rotate.Receiver = shop.PreviewRoot;
            // 10 degrees a world unit dragged (the screen is 1280 wide).
            rotate.RotateSpeed = new Vector3 (0f, 12800f, 0f);
        }

        /// <summary>A muzzle or chamber row: icon, current and next value, and buy buttons.</summary>
        static ShopCannonPartVisualItem CannonPart (GameObject menu, string name) {
            // Child names carry the part's name, so "MuzzleBuyMoney" and "ChamberBuyMoney" stay
            // distinct.
            var part = Add<ShopCannonPartVisualItem> (menu, name);
            part.ItemIconBack = Add<UISprite> (part.gameObject, name + "IconBack");
            part.NextItemIcon = Add<UITexture> (part.gameObject, name + "Icon");
            part.CurrentValue = Label (part.gameObject, name + "Current");
            part.UpgradeValue = Label (part.gameObject, name + "Next");
            part.BuyWithMoneyBtn = Button (part.gameObject, name + "BuyMoney");
            part.BuyWithGemsBtn = Button (part.gameObject, name + "BuyGems");
            return part;
        }

        static void Matching () {
            var root = Root ("Matching");
            var logic = root.AddComponent<MatchingSceneLogic> ();
            // LoadScene is not called from here; these builders run when EngineLoop loads their
            // scene.
            logic.Background = Add<UITexture> (root, "Background");
            // Both groups start hidden; MenuSelector gets them in this order, searching then
            // matched.
            var searching = Hidden (root, "Searching");
            logic.Indicator = Obj (searching, "Indicator").transform;
            var matched = Hidden (root, "Matched");
            // Player's name first, enemy's second.
            logic.Names = new[] { Label (matched, "PlayerNameLabel"), Label (matched, "EnemyNameLabel") };
            logic.ProgressBar = Slider (matched, "ProgressBar");
            logic.MatchFX = Clip ("Sounds/Match");
            logic.SpringFX = Clip ("Sounds/Spring");
            root.GetComponent<MenuSelector> ().Items = new[] { searching, matched };
            root.SetActive (true);
        }

        /// <summary>The battle; the tutorial battle is the same scene (the game picks its enemy).</summary>
        static void Battle (string name) {
            // The root carries the scene's name, "Battle" or "TutorialBattle".
            var root = Root (name);
            // The logic comes first: its Start places the ships before their movement starts.
            var logicObject = Obj (root, "BattleLogic");
            var logic = logicObject.AddComponent<BattleSceneLogic> ();
            // Not added here; it is expected on the object once BattleSceneLogic is added.
            var levelup = logicObject.GetComponent<LevelupLogic> ();

            // Ships: spawn points, the battle area in front of the player, and the pools.
            var ships = Add<ShipManager> (root, "ShipManager");
            // Centre (0, 0, 20) and size (20, 4, 16) span x from −10 to 10, y from −2 to 2, and z
            // from 12 to 28.
            ships.Bounds = new Bounds (new Vector3 (0f, 0f, 20f), new Vector3 (20f, 4f, 16f));
            // The player's spawn point sits at the origin, two units up.
            ships.PlayerSpawnPoint = Obj (ships.gameObject, "PlayerSpawn", 0f, 2f, 0f).transform;
            var enemySpawn = Obj (ships.gameObject, "EnemySpawn");
            enemySpawn.AddComponent<ShipMovement> ();
            ships.EnemySpawnPoint = enemySpawn.transform;
            // The ghost mount is a child of the enemy's spawn point.
            ships.EnemyGhostEffectMount = Obj (enemySpawn, "EnemyGhost");
            // Each pool takes a prefab from Prefabs, which is null unless Prefabs.Register has
            // already run.
            ships.StandardProjectiles = Pool (ships.gameObject, "Projectiles", Prefabs.Projectile);
            ships.CannonShootFXes = Pool (ships.gameObject, "ShootFXes", Prefabs.ShootFX);
            ships.WaterSplashes = Pool (ships.gameObject, "Splashes", Prefabs.Splash);
            ships.Explosions = Pool (ships.gameObject, "Explosions", Prefabs.Explosion);
            ships.SinkingFX = Clip ("Sounds/Sinking");
            Add<EnemyManager> (root, "EnemyManager");
            var powerups = Add<PowerupManager> (root, "PowerupManager");
            var modes = Add<GameModesManager> (root, "GameModesManager");
            var aim = Add<AimManager> (root, "AimManager");
            aim.Target = Obj (Obj (root, "AimRoot"), "Target").transform;
            // The eye sits inside a rig two units up.
            aim.EyeCamera = Obj (Obj (root, "CameraRig", 0f, 2f, 0f), "EyeCamera").transform;

            var ui = Obj (root, "UI");
            ui.layer = Layers.UI;
            logic.PlayerName = Label (ui, "PlayerName");
            logic.EnemyName = Label (ui, "EnemyName");
            logic.PlayerHealth = Bar (ui, "PlayerHealth");
            logic.EnemyHealth = Bar (ui, "EnemyHealth");
            aim.HitFader = Add<TweenAlpha> (ui, "HitFader");
            aim.HitFader.gameObject.AddComponent<UISprite> ();

            // Game modes, in GameMode order: the controls, exit confirmation, the enemy's end, victory, defeat, level-up.
            var hud = Obj (ui, "Hud");
            // Wheels at x = −3 and 3, with rotor objects named WheelH and WheelV.
            aim.WheelHorizontal = Wheel (hud, "WheelHorizontal", "WheelH", -3f);
            aim.WheelVertical = Wheel (hud, "WheelVertical", "WheelV", 3f);
            // No click handler; the aim manager is handed the object itself.
            aim.FireButton = Button (hud, "Fire").gameObject;
            var powerup = Button (hud, "Powerup");
            Add<UITexture> (powerup.gameObject, "Icon");
            // Private fields, so the names must match exactly.
            Set (powerups, "_powerupBtn", powerup);
            Set (powerups, "_powerupUsePopup", Add<TweenAlpha> (ui, "PowerupUsed"));
            Set (powerups, "_powerupUseFX", Clip ("Sounds/Powerup"));
            Button (hud, "Exit", logic.OnExitPressed);

            var confirm = Hidden (ui, "ConfirmExit");
            Button (confirm, "ExitAccept", logic.OnExitAcceptPressed);
            Button (confirm, "ExitDeny", logic.OnExitDeniedPressed);
            // An empty hidden object holds its own place in the mode list.
            var durak = Hidden (ui, "DurakSails");

            modes.VictoryRoot = Hidden (ui, "Victory");
            // Two slots: victory's enemy label at 0; slot 1 stays null until Defeat exists.
            modes.EnemyNames = new[] { Label (modes.VictoryRoot, "VictoryEnemyName"), null };
            modes.Level = Label (modes.VictoryRoot, "Level");
            modes.ExpSlider = Slider (modes.VictoryRoot, "ExpSlider");
            modes.ExpValue = Label (modes.VictoryRoot, "ExpValue");
            modes.MoneyValue = Label (modes.VictoryRoot, "MoneyValue");
            // Victory and Defeat both have a "SailToPort"; tap reaches Victory's first if both are
            // active.
            Button (modes.VictoryRoot, "SailToPort", logic.OnSailToPortPressed);
            modes.DefeatRoot = Hidden (ui, "Defeat");
            modes.EnemyNames[1] = Label (modes.DefeatRoot, "DefeatEnemyName");
            Button (modes.DefeatRoot, "SailToPort", logic.OnSailToPortPressed);

            modes.LevelupRoot = Hidden (ui, "Levelup");
            // EventsOnEnable is created here and calls levelup.OnShown; DelayOnEnable is 2.
            var onShown = modes.LevelupRoot.AddComponent<EventsOnEnableDisable> ();
            onShown.DelayOnEnable = 2f;
            onShown.EventsOnEnable = new UnityEvent ();
            onShown.EventsOnEnable.AddListener (levelup.OnShown);
            Set (levelup, "_level", Label (modes.LevelupRoot, "NewLevel"));
            Set (levelup, "_specialUnlockRoot", Obj (modes.LevelupRoot, "SpecialUnlock"));
            var unlock = Obj (modes.LevelupRoot, "UnlockItem");
            // GetField is case-sensitive, so "_UnlockItemRoot" has to keep its capital U.
            Set (levelup, "_UnlockItemRoot", unlock);
            Set (levelup, "_unlockItemIcon", Add<UITexture> (unlock, "UnlockIcon"));
            Set (levelup, "_noUnlockItemRoot", Obj (modes.LevelupRoot, "NoUnlock"));
            var rewards = Obj (modes.LevelupRoot, "Rewards");
            Set (levelup, "_resourcesRoot", rewards);
            Set (levelup, "_money", Label (rewards, "RewardMoney"));
            Set (levelup, "_gems", Label (rewards, "RewardGems"));

            modes.GameModes = new[] { hud, confirm, durak, modes.VictoryRoot, modes.DefeatRoot, modes.LevelupRoot };
            modes.BackgroundBlur = Hidden (ui, "BackgroundBlur");
            // An empty array rather than null.
            modes.MusicForModes = new string[0];
            // Activated last, so every component starts with its fields filled.
            root.SetActive (true);
        }

        static PoolContainer Pool (GameObject parent, string name, GameObject prefab) {
            var pool = Add<PoolContainer> (parent, name);
            // Set while the scene root is still inactive.
            pool.Prefab = prefab;
            return pool;
        }

        /// <summary>A steering wheel at (x, -2) with a rotor to drag.</summary>
        static SteeringWheel Wheel (GameObject parent, string name, string rotor, float x) {
            var wheel = Add<SteeringWheel> (parent, name);
            // The position is set after Add, which placed the wheel at the origin.
            wheel.transform.localPosition = new Vector3 (x, -2f, 0f);
            wheel.Rotor = Obj (wheel.gameObject, rotor).transform;
            // Empty arrays, not null.
            wheel.StationarySprites = new GameObject[0];
            wheel.MoveSprites = new GameObject[0];
            return wheel;
        }
    }
}
