/*
 * Drives the battle flow end to end through the test host: scripted commands such as "tap Fight"
 * go to Run, and the results are checked on scene objects, on the singleton managers' state and on
 * the profile the server stores. Small helpers are shared by the tests. MatchedBattle enters a
 * matched battle, SinkEnemy deals the enemy's full health, Receive injects a server line into the
 * network manager's receive path, ServerProfile waits for the server's copy of the profile, and
 * CountActive tallies active objects by name. Reflection through the Private flags reads and sets
 * private manager fields to force cases such as the enemy's drawn powerup. Each test first reaches
 * the port through a setup helper, and only then do its battle steps run.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Client.Common;
using Client.LocalLogics.BattleScene;
using Host;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>Matchmaking, the battle, powerups, the battle's end, leaving it, lost connections; and the battle's rules.</summary>
    public class BattleTests : GameTest {
        /// <summary>
        /// Finds private instance members. Receive uses it to reach the network manager's client
        /// and handler, and the powerup tests use it to set the enemy's powerup fields.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Read on each access, so every use sees the instance that is current at that moment
        /// rather than one captured earlier; Ships and Params below work the same way.
        /// </summary>
        static PlayerManager.GameSession Session { get { return PlayerManager.Instance.Session; } }

        static ShipManager Ships { get { return ShipManager.Instance; } }

        static ParametersManager Params { get { return ParametersManager.Instance; } }

        /// <summary>
        /// Needs the port with its Fight button showing, and returns once the scene named "Battle"
        /// has loaded.
        /// </summary>
        void MatchedBattle () {
            Run ("tap Fight");
            WaitForBattle ("Battle");
        }

        /// <summary>The hit that sinks the enemy (as a projectile's would), then the victory screen.</summary>
        void SinkEnemy () {
            // Damage equal to the enemy's current health brings it to exactly zero. The clamp test
            // below shows that a larger value would also stop at zero.
            Ships.RaiseOnEnemyShipDamagedEvent (Ships.EnemyHealth);
            WaitFor (() => Find ("Victory") != null);
        }

        /// <summary>A line from the server, through the network manager's receive path.</summary>
        static void Receive (string line) {
            var manager = NetworkManager.Instance;
            // The private client object is passed as the sender together with the line, so the
            // text goes through the same handler as data from the socket.
            var client = typeof (NetworkManager).GetField ("_client", Private).GetValue (manager);
            typeof (NetworkManager).GetMethod ("OnReceived", Private).Invoke (manager, new[] { client, line });
        }

        /// <summary>The profile the server keeps now.</summary>
        PlayerProfile ServerProfile () {
            PlayerProfile profile = null;
            // The error argument is ignored. The profile stays null until the callback runs, and
            // WaitFor keeps stepping frames until then.
            NetworkManager.Instance.GetProfile ((err, data) => profile = JsonSerialization.Deserialize<PlayerProfile> (data));
            WaitFor (() => profile != null);
            return profile;
        }

        /// <summary>Active objects of that name under root.</summary>
        static int CountActive (Transform root, string name) {
            // The root counts only if it is active in the hierarchy and its name matches. Children
            // are visited even when inactive, but the check on each one keeps them out of the
            // count.
            var count = root.gameObject.activeInHierarchy && root.name == name ? 1 : 0;
            for (var i = 0; i < root.childCount; i++) {
                count += CountActive (root.GetChild (i), name);
            }
            return count;
        }

        [Fact]
        public void FightMatchShowsBothNamesAndStartsBattleAndBadMatchGoesBackToPort () {
            PassTutorial ();
            var me = Text ("PlayerName");
            Run ("tap Fight");
            WaitFor (() => Scene == "Matching" && Find ("Searching") != null);
            // A match without the enemy's name, before the search has joined the server's matcher (1.5 s in).
            Receive ("{\"i\":180,\"t\":\"matched\",\"s\":\"{}\"}");
            WaitForPort ();
            Assert.NotEqual (180, Session.EnemyExp);

            Run ("tap Fight");
            // The label can exist before it holds text, so the wait also requires a non-empty name
            // before reading it.
            WaitFor (() => Find ("EnemyNameLabel") != null && Text ("EnemyNameLabel") != "");
            var enemy = Text ("EnemyNameLabel");
            Assert.Equal (me, Text ("PlayerNameLabel"));
            WaitForBattle ("Battle");
            Assert.Equal (me, Text ("PlayerName"));
            Assert.Equal (enemy, Text ("EnemyName"));
        }

        [Fact]
        public void WheelsAimFireLocksCannonHitsLowerBarsAndLightFires () {
            QuickPlayToPort ();
            TutorialBattle ();
            var aim = AimManager.Instance;
            aim.SetPosition (0.5f, 0.5f);
            var start = aim.Target.localPosition;
            Run ("drag WheelH -2 -2");
            var turned = aim.Target.localPosition;
            Assert.True (Math.Abs (turned.x - start.x) > 1f, "horizontal wheel turns the aim");
            // Turning the horizontal wheel changes the direction but keeps the aim's distance from
            // the origin, to three decimals.
            Assert.Equal (start.magnitude, turned.magnitude, 3);
            Run ("drag WheelV 4 -2");
            Assert.True (Math.Abs (aim.Target.localPosition.magnitude - turned.magnitude) > 1f, "vertical wheel moves the aim's distance");

            // The enemy holds still for the aimed shot.
            Ships.SetEnemySpeedFactor (0f);
            var enemy = Ships.EnemySpawnPoint.position;
            // The aim turns up to the angle of the area's near corner, and reaches from its near to its far side.
            var maxAngle = Math.Atan2 (Ships.Bounds.max.x, Ships.Bounds.min.z);
            var distance = Math.Sqrt (enemy.x * enemy.x + enemy.z * enemy.z);
            // The angle is mapped from the range -maxAngle to maxAngle onto 0 to 1, and the
            // distance is mapped from min.z to max.z onto 0 to 1. For example, an enemy straight
            // ahead gives 0.5 horizontally, and a distance of 20 between z bounds 10 and 30 gives
            // 0.5 vertically.
            aim.SetPosition ((float) ((Math.Atan2 (enemy.x, enemy.z) + maxAngle) / (2 * maxAngle)),
                (float) ((distance - Ships.Bounds.min.z) / (Ships.Bounds.max.z - Ships.Bounds.min.z)));
            Assert.Equal (0, CountActive (Ships.EnemySpawnPoint, "HullFire(Clone)"));
            Run ("tap Fire");
            Assert.True (aim.Cannon.IsLocked);
            Assert.Equal (1, CountActive (Ships.StandardProjectiles.transform, "Projectile(Clone)"));
            // This stops 0.6 s before the cooldown ends, so the cannon must still be locked while
            // the hit has already landed. The wait below then expects the unlock within 1.5 s.
            Host.Wait (aim.Cannon.Cooldown - 0.6f);
            Assert.True (aim.Cannon.IsLocked, "locked for the cooldown");
            Assert.True (Ships.EnemyHealth < Ships.EnemyMaxHealth);
            Assert.True (Find ("EnemyHealth").GetComponent<UIProgressBar> ().value < 1f);
            Assert.True (CountActive (Ships.EnemySpawnPoint, "HullFire(Clone)") > 0, "fires on the enemy's hull");
            WaitFor (() => !aim.Cannon.IsLocked, 1.5f);

            // The enemy fires back at its own pace; about four shots in ten hit.
            var health = Ships.PlayerHealth;
            // The enemy's shots only sometimes hit, so up to 120 s of game time is allowed.
            WaitFor (() => Ships.PlayerHealth < health, 120f);
            Assert.True (Find ("PlayerHealth").GetComponent<UIProgressBar> ().value < 1f);
            Assert.NotNull (Find ("HitFader"));
        }

        [Fact]
        public void PowerupAppliesOnceTellsServerAndEnemyUsesItsOwnAfterPlayerFires () {
            // A returning player of level 4 (powerup 0 for sale): the server's accounts file is edited while the game is stopped.
            QuickPlayToPort ();
            var exp = Params.GetExpByLevel (4);
            ContinueWithServerProfiles (profile => {
                profile.Exp = exp;
                profile.IsTutorialPassed = true;
            });
            Run ("tap Shop");
            WaitFor (() => Find ("Powerup0BuyMoney") != null && !Globals.IsUILocked);
            Run ("tap Powerup0BuyMoney");
            // Ship.Powerup holds the powerup id plus one, so 1 means powerup 0 is fitted. The 0
            // checked on the server profile further down means nothing is fitted after use.
            WaitFor (() => Profile.Ship.Powerup == 1 && !Globals.IsUILocked);
            Run ("tap ShopClose");
            WaitFor (() => Find ("Fight") != null && !Globals.IsUILocked);
            MatchedBattle ();

            Ships.RaiseOnPlayerShipDamagedEvent (30);
            var health = Ships.PlayerHealth;
            Run ("tap Powerup");
            Assert.True (Ships.PlayerHealth > health, "healed");
            Assert.Null (Find ("Powerup"));
            health = Ships.PlayerHealth;
            // A second use of the same powerup must leave the player's health unchanged.
            PowerupManager.Instance.UsePlayerPowerup ();
            Assert.Equal (health, Ships.PlayerHealth);
            Assert.Equal (0, ServerProfile ().Ship.Powerup);

            // The enemy drew powerup 4 (evade, with the ghost): it uses it when the player fires.
            typeof (PowerupManager).GetField ("_enemyPwpID", Private).SetValue (PowerupManager.Instance, 4);
            typeof (PowerupManager).GetField ("_enemyPwpLevel", Private).SetValue (PowerupManager.Instance, 0);
            Assert.Equal (0, Ships.EnemyEvadeChance);
            Assert.Null (Find ("EnemyGhost"));
            Run ("tap Fire", "wait 0.1");
            // After the player's shot, the enemy's evade chance equals the data for powerup 4 at
            // level 0.
            Assert.Equal (Params.GetPowerupData (4, 0), Ships.EnemyEvadeChance);
            Assert.NotNull (Find ("EnemyGhost"));
            Assert.True (Find ("PowerupUsed").GetComponent<TweenAlpha> ().enabled, "the enemy's powerup popup");
        }

        [Fact]
        public void SinkingEnemyShowsVictoryAndRewardLevelUpsShowUnlockAndBeingSunkShowsDefeat () {
            PassTutorial ();
            // Level 1 (11 exp from the tutorial): a win gives 35 exp and 60 money, and level 2.
            MatchedBattle ();
            SinkEnemy ();
            Assert.Equal (Session.EnemyName, Text ("VictoryEnemyName"));
            Assert.Equal (new[] { 35, 60 }, Session.Reward);
            Assert.Equal ("+35", Text ("ExpValue"));
            Assert.Equal ("+60", Text ("MoneyValue"));
            Assert.Equal ("2", Text ("Level"));
            Run ("tap SailToPort");
            WaitFor (() => Find ("Levelup") != null);
            Assert.Equal ("2", Text ("NewLevel"));
            Assert.NotNull (Find ("SpecialUnlock"));
            Assert.Null (Find ("Rewards"));
            WaitForPort ();
            Assert.Equal ("2", Text ("Level"));

            // Level 2 (46 exp): a win gives 40 exp, level 3 with hull 1 unlocked, 200 money and 2 gems.
            var money = Session.Profile.Money;
            MatchedBattle ();
            SinkEnemy ();
            Run ("tap SailToPort");
            WaitFor (() => Find ("Levelup") != null);
            Assert.Equal ("3", Text ("NewLevel"));
            Assert.NotNull (Find ("UnlockItem"));
            Assert.Null (Find ("SpecialUnlock"));
            Assert.Equal ("200", Text ("RewardMoney"));
            Assert.Equal ("2", Text ("RewardGems"));
            WaitForPort ();
            Assert.Equal ("3", Text ("Level"));
            // The profile gains the battle's money plus the 200 from the level-up reward, as the
            // sum in this assertion shows.
            Assert.Equal (money + 70 + 200, Session.Profile.Money);

            MatchedBattle ();
            // Damage equal to the player's current health sinks the player, which leads to the
            // defeat screen.
            Ships.RaiseOnPlayerShipDamagedEvent (Ships.PlayerHealth);
            WaitFor (() => Find ("Defeat") != null);
            Assert.True (Session.IsWeLost);
            Assert.Equal (Session.EnemyName, Text ("DefeatEnemyName"));
            Assert.Null (Find ("Victory"));
            SailToPort ();
        }

        [Fact]
        public void ExitAsksDenyReturnsToBattleAcceptLosesAndEnemySailsAway () {
            QuickPlayToPort ();
            TutorialBattle ();
            Run ("tap Exit");
            Assert.NotNull (Find ("ConfirmExit"));
            Assert.Null (Find ("Fire"));
            Run ("tap ExitDeny");
            Assert.Null (Find ("ConfirmExit"));
            Assert.NotNull (Find ("Fire"));
            Run ("tap Exit", "tap ExitAccept");
            // The enemy's x is taken right after the exit is accepted. One second later it must be
            // more than a unit further along +x.
            var x = Ships.EnemySpawnPoint.position.x;
            WaitFor (() => Find ("Defeat") != null);
            Assert.True (Session.IsWeLost);
            Run ("wait 1");
            Assert.True (Ships.EnemySpawnPoint.position.x > x + 1f, "the enemy sails away");
        }

        [Fact]
        public void DroppedConnectionInPortMatchingAndBattleLeadsToMainMenu () {
            PassTutorial ();
            Run ("drop");
            WaitForMenu ();
            Run ("tap Continue");
            WaitForPort ();
            Run ("tap Fight");
            WaitFor (() => Scene == "Matching" && Find ("Searching") != null);
            // At once (frames in real time, as the notice comes from the socket), not by the matching's later check (6.5 s in).
            Host.RealTime = true;
            Run ("drop");
            WaitFor (() => Scene == "MainMenu", 4f);
            // This goes back to normal frame stepping for the rest of the test.
            Host.RealTime = false;
            WaitForMenu ();
            Run ("tap Continue");
            WaitForPort ();
            MatchedBattle ();
            Run ("drop");
            WaitForMenu ();
        }

        [Fact]
        public void ShipManagerClampsDamageAndHealRaisesDamageEventAndRollsEvade () {
            QuickPlayToPort ();
            TutorialBattle ();
            var events = new List<string> ();
            Ships.OnShipDamaged += (isPlayer, damage) => events.Add (isPlayer + " " + damage);
            var max = Ships.PlayerMaxHealth;
            Ships.RaiseOnPlayerShipDamagedEvent (10);
            Assert.Equal (max - 10, Ships.PlayerHealth);
            // Healing caps at the maximum health. Negative amounts lower the health, and -1000
            // stops at zero.
            Ships.HealPlayer (1000);
            Assert.Equal (max, Ships.PlayerHealth);
            Ships.HealPlayer (-30);
            Assert.Equal (max - 30, Ships.PlayerHealth);
            Ships.HealPlayer (-1000);
            Assert.Equal (0, Ships.PlayerHealth);
            Ships.RaiseOnEnemyShipDamagedEvent (Ships.EnemyMaxHealth + 5);
            Assert.Equal (0, Ships.EnemyHealth);
            // Only the two RaiseOn calls appear in the list, and the enemy's damage is reported
            // unclamped (max plus 5). None of the HealPlayer calls added an entry.
            Assert.Equal (new[] { "True 10", "False " + (Ships.EnemyMaxHealth + 5) }, events);

            Ships.SetPlayerEvade (0);
            Ships.SetEnemyEvade (100);
            // Evade values of 0 and 100 leave no chance either way, so all 200 rolls must agree.
            for (var i = 0; i < 200; i++) {
                Assert.False (Ships.IsPlayerEvaded ());
                Assert.True (Ships.IsEnemyEvaded ());
            }
            Ships.SetPlayerEvade (100);
            Ships.SetEnemyEvade (0);
            for (var i = 0; i < 200; i++) {
                Assert.True (Ships.IsPlayerEvaded ());
                Assert.False (Ships.IsEnemyEvaded ());
            }
        }

        /// <summary>Fits powerup id on the session's profile at level 26 (every powerup at its top level), enters the tutorial battle and taps Powerup; returns the powerup's value.</summary>
        int UsePowerup (int id, Action before = null) {
            Profile.Exp = Params.GetExpByLevel (26);
            Profile.Ship.Powerup = id + 1;
            TutorialBattle ();
            if (before != null) {
                before ();
            }
            Run ("tap Powerup");
            return Params.GetPowerupData (id, Params.GetPowerupLevel (id, 26));
        }

        [Fact]
        public void PowerupEffectsHealVolleyDamageSpeedAndEvade () {
            QuickPlayToPort ();
            var health = 0;
            var heal = UsePowerup (0, () => {
                Ships.HealPlayer (-Ships.PlayerMaxHealth * 3 / 4);
                health = Ships.PlayerHealth;
            });
            // The heal is a percentage of max health, truncated. For example, max 200 and a value
            // of 25 give +50.
            Assert.Equal (health + (int) (heal / 100f * Ships.PlayerMaxHealth), Ships.PlayerHealth);
            LeaveBattle ();

            var bonus = UsePowerup (2);
            var cannon = AimManager.Instance.Cannon;
            // The damage bonus is a truncated percentage of the cannon's base damage, added on top
            // of that base.
            Assert.Equal (cannon.BaseDamage + (int) (bonus / 100f * cannon.BaseDamage), cannon.TotalDamage);
            LeaveBattle ();

            var speed = UsePowerup (3);
            // The speed powerup raises evade from 15 by its percentage. For example, 20 gives
            // (int)(15 * 1.2) = 18.
            Assert.Equal ((int) (15 * (1f + speed / 100f)), Ships.PlayerEvadeChance);
            LeaveBattle ();

            // The evade powerup sets the chance to its own value. For the player it shows no enemy
            // ghost.
            Assert.Equal (UsePowerup (4), Ships.PlayerEvadeChance);
            Assert.Null (Find ("EnemyGhost"));
            LeaveBattle ();

            // The volley: shells 0.25 s apart, each a second in the air.
            var shells = UsePowerup (1);
            var inFlight = 0;
            // Frames are stepped for one second while the peak number of projectiles in the air is
            // kept. With shells 0.25 s apart and each flying a second, the test expects all of
            // them to be in the air at once.
            for (var t = 0f; t < 1f; t += GameHost.FrameTime) {
                Host.Wait (GameHost.FrameTime);
                inFlight = Math.Max (inFlight, CountActive (Ships.StandardProjectiles.transform, "Projectile(Clone)"));
            }
            Assert.True (shells > 1);
            Assert.Equal (shells, inFlight);
        }

        [Fact]
        public void SetModeShowsOnlyItsModeAndBlurAndResultsOnlyForVictoryDefeatAndLevelup () {
            QuickPlayToPort ();
            TutorialBattle ();
            var modes = GameModesManager.Instance;
            // These reward values are set before any mode is shown, so the texts checked later can
            // be traced to them.
            Session.Reward[0] = 7;
            Session.Reward[1] = 9;
            modes.SetMode (GameModesManager.GameMode.DurakSails);
            Assert.NotNull (Find ("DurakSails"));
            Assert.Null (Find ("Hud"));
            Assert.Null (Find ("BackgroundBlur"));
            Assert.Equal ("", modes.ExpValue.text);

            modes.SetMode (GameModesManager.GameMode.GlorySails_Win);
            Assert.NotNull (Find ("Victory"));
            Assert.Null (Find ("DurakSails"));
            Assert.NotNull (Find ("BackgroundBlur"));
            Assert.Equal ("+7", modes.ExpValue.text);
            Assert.Equal ("+9", modes.MoneyValue.text);
            Assert.Equal (Session.EnemyName, Text ("VictoryEnemyName"));

            Session.IsWeLost = true;
            Session.Reward[0] = 8;
            modes.SetMode (GameModesManager.GameMode.GlorySails_Lose);
            Assert.NotNull (Find ("Defeat"));
            Assert.Null (Find ("Victory"));
            Assert.NotNull (Find ("BackgroundBlur"));
            Assert.Equal (Session.EnemyName, Text ("DefeatEnemyName"));
            // Reward[0] was changed to 8, yet the exp text stays "+7", so the defeat mode did not
            // rewrite it.
            Assert.Equal ("+7", modes.ExpValue.text);

            modes.SetMode (GameModesManager.GameMode.Levelup);
            Assert.NotNull (Find ("Levelup"));
            Assert.Null (Find ("Defeat"));
            Assert.NotNull (Find ("BackgroundBlur"));

            modes.SetMode (GameModesManager.GameMode.ConfirmExit);
            Assert.NotNull (Find ("ConfirmExit"));
            Assert.Null (Find ("Levelup"));
            Assert.Null (Find ("BackgroundBlur"));

            // A mode number one past the last shows no mode at all and no blur.
            modes.SetMode (modes.GameModes.Length);
            foreach (var mode in modes.GameModes) {
                Assert.False (mode.activeSelf, mode.name);
            }
            Assert.Null (Find ("BackgroundBlur"));
        }
    }
}
