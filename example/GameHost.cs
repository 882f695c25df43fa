/*
 * Runs the game without a screen. Start creates and starts a local server, registers prefabs and
 * scenes once per process, loads MainMenu and steps the frames that bring it up. Wait advances the
 * engine in fixed FrameTime steps, paced to the wall clock when RealTime is set. Execute splits a
 * text command and plays it as input: it finds objects by name among active hierarchies and sends
 * NGUI messages through UICamera.Notify, or it dumps the scene tree with Show. Stop tears down the
 * objects and the server. The drop command needs a server that Start has created.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using Client.Common;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host {
    /// <summary>
    /// Plays Unity's part: starts the server stand-in, registers the scenes and prefabs, steps
    /// frames and runs the player's commands.
    /// </summary>
    internal sealed class GameHost {
        /// <summary>Length of one frame in seconds.</summary>
        public const float FrameTime = 1f / 30f;

        /// <summary>
        /// Static, so it outlives a single host: a second Start, even on a new GameHost, skips
        /// registering prefabs and scenes again.
        /// </summary>
        static bool _registered;

        /// <summary>
        /// Null before Start and after Stop; the drop command reads it without a check.
        /// </summary>
        GameServer.Server _server;

        /// <summary>
        /// Wall clock running from construction, read only for real-time pacing.
        /// </summary>
        readonly Stopwatch _clock = Stopwatch.StartNew ();

        /// <summary>
        /// Clock time, in seconds, at which the next frame is due when RealTime is on.
        /// </summary>
        double _nextFrameAt;

        /// <summary>Frames keep real time (else they run as fast as the network lets them).</summary>
        public bool RealTime { get; set; }

        /// <summary>A quit command ran or the game asked to quit.</summary>
        public bool QuitRequested { get { return _quit || EngineLoop.QuitRequested; } }

        /// <summary>
        /// Set only by the quit command and cleared by Start; EngineLoop's own quit flag is read
        /// separately.
        /// </summary>
        bool _quit;

        /// <summary>Starts the server, registers scenes and prefabs once, and loads the main menu.</summary>
        public void Start () {
            // A static flag, so it is cleared on every start in case an earlier session left the
            // UI locked.
            Globals.IsUILocked = false;
            _quit = false;
            // A fresh server on each Start, on the port ServerPort picks.
            _server = new GameServer.Server (Application.persistentDataPath, ServerPort ());
            _server.Start ();
            // Prefabs register before Scenes because the scene builders read the Prefabs fields.
            if (!_registered) {
                _registered = true;
                Prefabs.Register ();
                Scenes.Register ();
            }
            // One frame loads the scene, the next starts its components.
            SceneManager.LoadScene ("MainMenu");
            EngineLoop.Step (FrameTime);
            EngineLoop.Step (FrameTime);
            // Pacing counts from the moment loading finished, so the loading frames are not
            // treated as lag.
            _nextFrameAt = _clock.Elapsed.TotalSeconds;
        }

        /// <summary>The port of the proxy setting (http_proxy) when it points at this machine, else 5000.</summary>
        static int ServerPort () {
            Uri proxy;
            var setting = Environment.GetEnvironmentVariable ("http_proxy");
            return Uri.TryCreate (setting, UriKind.Absolute, out proxy) && proxy.IsLoopback ? proxy.Port : 5000;
        }

        /// <summary>Destroys every object and stops the server.</summary>
        public void Stop () {
            // Objects are destroyed while the server still runs; the server is stopped after them.
            EngineLoop.Reset ();
            if (_server != null) {
                _server.Stop ();
                _server = null;
            }
        }

        /// <summary>Steps frames for the given time.</summary>
        public void Wait (float seconds) {
            // Seconds are turned into whole frames, with at least one frame. For example, 0.1 s is
            // 3 frames, 0.01 s rounds to 0 and becomes 1, and a negative time also becomes 1.
            var frames = Math.Max (1, (int) Math.Round (seconds / FrameTime));
            // Only the engine's quit request cuts the wait short; the quit command's flag does
            // not.
            for (var i = 0; i < frames && !EngineLoop.QuitRequested; i++) {
                EngineLoop.Step (FrameTime);
                if (RealTime) {
                    // The due time moves one frame ahead, but never more than 1 s behind the
                    // clock. After a 3 s stall with the due time at 10 and the clock at 13, it
                    // jumps to 12. About 30 frames then run without sleeping before pacing catches
                    // up, instead of 90.
                    _nextFrameAt = Math.Max (_nextFrameAt + FrameTime, _clock.Elapsed.TotalSeconds - 1.0);
                    var ahead = _nextFrameAt - _clock.Elapsed.TotalSeconds;
                    if (ahead > 0) {
                        Thread.Sleep (TimeSpan.FromSeconds (ahead));
                    }
                } else {
                    // Game time still moves FrameTime a frame; this sleep only yields the thread
                    // between frames.
                    Thread.Sleep (2);
                }
            }
        }

        /// <summary>Runs one command and returns what it printed.</summary>
        public string Execute (string command) {
            // Runs of spaces and tabs count as one separator; a blank line prints nothing.
            var parts = command.Split (new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) {
                return string.Empty;
            }
            // A missing argument shows up as an out-of-range index into parts, and a bad number as
            // float.Parse's FormatException. For example, "drag Fire 1" reports a missing
            // argument. Other exceptions propagate to the caller.
            try {
                switch (parts[0]) {
                    case "tap":
                        return Tap (parts[1]);
                    case "drag":
                        return Drag (parts[1], Number (parts[2]), Number (parts[3]));
                    case "slide":
                        return Slide (parts[1], Number (parts[2]));
                    case "wait":
                        Wait (Number (parts[1]));
                        return string.Empty;
                    case "web-done":
                        var web = UnityEngine.Object.FindObjectOfType<UniWebView> ();
                        if (web == null) {
                            return "no active web view\n";
                        }
                        web.PressDone ();
                        return string.Empty;
                    case "drop":
                        // Uses the server created by Start.
                        _server.DropConnections ();
                        return string.Empty;
                    case "show":
                        return Show ();
                    case "quit":
                        // Only raises the flag; the caller's loop reads QuitRequested and stops.
                        _quit = true;
                        return string.Empty;
                }
                return "unknown command: " + parts[0] + "\n";
            } catch (IndexOutOfRangeException) {
                return "missing argument: " + command + "\n";
            } catch (FormatException) {
                return "bad number: " + command + "\n";
            }
        }

        static float Number (string text) {
            // The invariant culture makes a point the decimal separator whatever the machine's
            // locale.
            return float.Parse (text, CultureInfo.InvariantCulture);
        }

        /// <summary>The first active object with that name, searched through every root's hierarchy.</summary>
        public static GameObject Find (string name) {
            // Roots are searched in EngineLoop's order and each subtree depth-first, so with
            // duplicate names the first active match wins.
            foreach (var root in EngineLoop.Roots) {
                var found = Find (root.transform, name);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        static GameObject Find (Transform t, string name) {
            // An inactive object hides its whole subtree, so buttons in hidden menus cannot be
            // found or tapped.
            if (!t.gameObject.activeInHierarchy) {
                return null;
            }
            if (t.gameObject.name == name) {
                return t.gameObject;
            }
            for (var i = 0; i < t.childCount; i++) {
                var found = Find (t.GetChild (i), name);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }

        static string Tap (string name) {
            var go = Find (name);
            if (go == null) {
                return "no active object " + name + "\n";
            }
            // A tap is a single OnClick message, with no press or release around it.
            UICamera.Notify (go, "OnClick", null);
            return string.Empty;
        }

        /// <summary>A finger pressed a little off the object's position, moved to (x, y, 0) in steps, then lifted.</summary>
        string Drag (string name, float x, float y) {
            const int Steps = 10;
            var go = Find (name);
            if (go == null) {
                return "no active object " + name + "\n";
            }
            // World coordinates: the press starts one unit above the object, and the target has z
            // = 0.
            var start = go.transform.position + new Vector3 (0f, 1f, 0f);
            var end = new Vector3 (x, y, 0f);
            // Set before OnPress, so the press handler sees the start point.
            UICamera.lastWorldPosition = start;
            UICamera.Notify (go, "OnPress", true);
            // Each of the ten steps moves a tenth of the way and sends that step's delta. From
            // (0,1,0) to (0,11,0), every OnDrag gets (0,1), and the deltas add up to the whole
            // move. One frame is stepped after each, so the game updates between drags.
            for (var i = 1; i <= Steps; i++) {
                var last = UICamera.lastWorldPosition;
                UICamera.lastWorldPosition = Vector3.Lerp (start, end, (float) i / Steps);
                var delta = UICamera.lastWorldPosition - last;
                UICamera.Notify (go, "OnDrag", new Vector2 (delta.x, delta.y));
                Wait (FrameTime);
            }
            UICamera.Notify (go, "OnPress", false);
            return string.Empty;
        }

        /// <summary>
        /// The value is written straight to the slider; an object without a UISlider reports the
        /// same error as a missing one.
        /// </summary>
        static string Slide (string name, float value) {
            var go = Find (name);
            var slider = go != null ? go.GetComponent<UISlider> () : null;
            if (slider == null) {
                return "no active slider " + name + "\n";
            }
            slider.value = value;
            return string.Empty;
        }

        /// <summary>The scene's name, then every active object by depth with its text, value, button state or position.</summary>
        static string Show () {
            var text = new StringBuilder ();
            // The first line is the active scene's name; one line per active object follows.
            text.Append ("scene ").Append (SceneManager.GetActiveScene ().name).Append ('\n');
            foreach (var root in EngineLoop.Roots) {
                Show (root.transform, 0, text);
            }
            return text.ToString ();
        }

        /// <summary>Size of an angle in degrees, 0 to 180.</summary>
        static float Turn (float angle) {
            // The distance of an angle from zero, whatever its sign or wrap. For 350: 350 + 540 =
            // 890, and 890 % 360 = 170; 170 − 180 = −10, giving 10. For −90 the result is 90, and
            // for 180 it is 180.
            return Math.Abs (((angle % 360f) + 540f) % 360f - 180f);
        }

        static void Show (Transform t, int depth, StringBuilder text) {
            var go = t.gameObject;
            if (!go.activeInHierarchy) {
                return;
            }
            // Two spaces of indent a level.
            text.Append (' ', depth * 2).Append (go.name);
            var label = go.GetComponent<UILabel> ();
            var bar = go.GetComponent<UIProgressBar> ();
            var button = go.GetComponent<UIButton> ();
            // One detail a line, chosen in order: a label's text, else a bar's value, else a
            // button's state, else the world position.
            if (label != null) {
                text.Append (" \"").Append (label.text).Append ('"');
            } else if (bar != null) {
                text.Append (" = ").Append (bar.value.ToString ("0.00", CultureInfo.InvariantCulture));
            } else if (button != null) {
                text.Append (button.isEnabled ? " [button]" : " [button, disabled]");
            } else {
                var p = t.position;
                var r = t.rotation.eulerAngles;
                text.AppendFormat (CultureInfo.InvariantCulture, " ({0:0.0}, {1:0.0}, {2:0.0})", p.x, p.y, p.z);
                // Rotation is printed only past half a degree in all, so values like 359.99 that
                // are nearly zero stay silent.
                if (Turn (r.x) + Turn (r.y) + Turn (r.z) > 0.5f) {
                    text.AppendFormat (CultureInfo.InvariantCulture, " turned ({0:0}, {1:0}, {2:0})", r.x, r.y, r.z);
                }
            }
            text.Append ('\n');
            for (var i = 0; i < t.childCount; i++) {
                Show (t.GetChild (i), depth + 1, text);
            }
        }
    }
}
