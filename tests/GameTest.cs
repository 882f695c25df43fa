using System;
using System.IO;
using System.Runtime.CompilerServices;
using Host;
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
            if (Environment.GetEnvironmentVariable ("http_proxy") == null) {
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

        public void Dispose () {
            Host.Stop ();
            try {
                Directory.Delete (DataFolder, true);
            } catch (IOException) {
            }
        }
    }
}
