using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Client.Common;
using Client.LocalLogics.BattleScene;
using Host;
using LeopotamGroup.Serialization;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace Tests {
    /// <summary>
    /// A game on its own data folder, driven through the host; the proxy points the code's server address at
    /// this machine.
    /// </summary>
    public abstract class GameTest : IDisposable {
        [ModuleInitializer]
        internal static void SetProxy () {
            Uri proxy;
            if (!Uri.TryCreate (Environment.GetEnvironmentVariable ("http_proxy"), UriKind.Absolute, out proxy) || !proxy.IsLoopback) {
                Environment.SetEnvironmentVariable ("http_proxy", "http://127.0.0.1:5000");
            }
        }

        internal readonly GameHost Host = new GameHost ();

        protected readonly string DataFolder = Path.Combine (Path.GetTempPath (), "game-tests-" + Guid.NewGuid ().ToString ("N"));

        protected GameTest () {
            Directory.CreateDirectory (DataFolder);
            Environment.SetEnvironmentVariable ("GAME_DATA_DIR", DataFolder);
            EngineLoop.Reset ();
        }

        /// <summary>Starts the server and the main menu.</summary>
        protected void StartGame () {
            Host.Start ();
        }

        /// <summary>Stops the game and starts it again on the same data folder.</summary>
        protected void RestartGame () {
            Host.Stop ();
            Host.Start ();
        }

        /// <summary>Runs the commands in order and fails on one the host can't run.</summary>
        protected void Run (params string[] commands) {
            foreach (var command in commands) {
                var output = Host.Execute (command);
                Assert.False (output.StartsWith ("no active") || output.StartsWith ("unknown") || output.StartsWith ("missing") || output.StartsWith ("bad"), command + ": " + output);
            }
        }

        /// <summary>
        /// Runs frames until the condition holds: at most for the given game time, or with none given at most
        /// 30 s of real time (the server answers in real time, and frames run faster).
        /// </summary>
        protected void WaitFor (Func<bool> condition, float seconds = 0f) {
            var clock = System.Diagnostics.Stopwatch.StartNew ();
            for (var t = 0f; !condition () && (seconds > 0f ? t < seconds : clock.Elapsed.TotalSeconds < 30); t += GameHost.FrameTime) {
                Host.Wait (GameHost.FrameTime);
            }
            Assert.True (condition (), "condition not met");
        }

        /// <summary>
        /// Stops the game, changes every profile the server keeps in its accounts file, starts again and
        /// continues to the port.
        /// </summary>
        protected void ContinueWithServerProfiles (Action<PlayerProfile> change) {
            Host.Stop ();
            var path = Path.Combine (DataFolder, "accounts.json");
            var accounts = JsonSerialization.Deserialize<Dictionary<string, GameServer.Account>> (File.ReadAllText (path));
            foreach (var account in accounts.Values) {
                change (account.Profile);
            }
            File.WriteAllText (path, JsonSerialization.Serialize (accounts));
            Host.Start ();
            WaitForMenu ();
            Run ("tap Continue");
            WaitForPort ();
        }

        /// <summary>The active object of that name, or null.</summary>
        protected static GameObject Find (string name) {
            return GameHost.Find (name);
        }

        /// <summary>The text of the active label of that name.</summary>
        protected static string Text (string name) {
            var go = Find (name);
            Assert.True (go != null, "no active " + name);
            return go.GetComponent<UILabel> ().text;
        }

        /// <summary>Name of the scene now loaded.</summary>
        protected static string Scene {
            get { return UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name; }
        }

        /// <summary>The player's settings.</summary>
        private protected static PlayerManager.PlayerSettings Settings { get { return PlayerManager.Instance.Settings; } }

        /// <summary>The session's profile.</summary>
        protected static PlayerProfile Profile { get { return PlayerManager.Instance.Session.Profile; } }

        /// <summary>The text of a button's child label (a buy button's price).</summary>
        protected static string ButtonText (string button) {
            var go = Find (button);
            Assert.True (go != null, "no active " + button);
            return go.GetComponentInChildren<UILabel> ().text;
        }

        /// <summary>Waits until the port shows the player's name and its opening camera move is over (taps before are ignored).</summary>
        protected void WaitForPort () {
            WaitFor (() => Scene == "PlayerProfile" && Find ("PlayerName") != null && Text ("PlayerName") != "" && !Globals.IsUILocked);
        }

        /// <summary>Waits until the main menu offers the saved account.</summary>
        protected void WaitForMenu () {
            WaitFor (() => Scene == "MainMenu" && Find ("Continue") != null && Find ("QuickPlay") == null);
        }

        /// <summary>Waits until the battle in that scene is set up (the enemy named) and takes input.</summary>
        protected void WaitForBattle (string scene) {
            WaitFor (() => Scene == scene && Find ("EnemyName") != null && Text ("EnemyName") != "" && Find ("Fire") != null
                && AimManager.IsInstanceCreated () && AimManager.Instance.AllowUserInput && !Globals.IsUILocked);
        }

        /// <summary>A new player's first port visit: quick play.</summary>
        protected void QuickPlayToPort () {
            StartGame ();
            Run ("tap QuickPlay");
            WaitForPort ();
        }

        /// <summary>The tutorial battle from the port: TutorialFight.</summary>
        protected void TutorialBattle () {
            Run ("tap TutorialFight");
            WaitForBattle ("TutorialBattle");
        }

        /// <summary>Leaves the battle (exit, accept: lost with health left) and sails to the port.</summary>
        protected void LeaveBattle () {
            Run ("tap Exit", "tap ExitAccept");
            SailToPort ();
        }

        /// <summary>Sails from the battle's end screen to the port.</summary>
        protected void SailToPort () {
            WaitFor (() => Find ("SailToPort") != null);
            Run ("tap SailToPort");
            WaitForPort ();
        }

        /// <summary>A new player through the whole tutorial to the port's menu.</summary>
        protected void PassTutorial () {
            QuickPlayToPort ();
            FinishTutorial ();
        }

        /// <summary>From a new player's first port visit: the tutorial battle left, then the first shop visit, to the port's menu.</summary>
        protected void FinishTutorial () {
            TutorialBattle ();
            LeaveBattle ();
            Run ("tap TutorialShop");
            WaitFor (() => Find ("ShopClose") != null);
            Run ("tap ShopClose");
            WaitFor (() => Find ("Fight") != null && !Globals.IsUILocked);
        }

        public void Dispose () {
            Host.Stop ();
            try {
                Directory.Delete (DataFolder, true);
            } catch (IOException) {
            }
        }
    }
}
