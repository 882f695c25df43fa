// Stand-in for Unity's services and assets: Time, Screen, Application, Debug, PlayerPrefs, Resources, TextAsset, Texture2D, AudioClip, Material (engine), written for this project.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine {
    /// <summary>Frame time, advanced by EngineLoop.Step.</summary>
    public static class Time {
        /// <summary>Scaled seconds since the start.</summary>
        public static float time { get; internal set; }

        /// <summary>Scaled seconds of the current frame.</summary>
        public static float deltaTime { get; internal set; }

        /// <summary>Unscaled seconds since the start.</summary>
        public static float realtimeSinceStartup { get; internal set; }

        /// <summary>Speed of game time (0 pauses it).</summary>
        public static float timeScale { get; set; } = 1f;
    }

    /// <summary>The (virtual) screen.</summary>
    public static class Screen {
        /// <summary>Width in pixels.</summary>
        public static int width => 1280;

        /// <summary>Height in pixels.</summary>
        public static int height => 720;
    }

    /// <summary>The running application.</summary>
    public static class Application {
        /// <summary>Asks the host to stop (sets EngineLoop.QuitRequested).</summary>
        public static void Quit () => EngineLoop.QuitRequested = true;

        /// <summary>Data folder: GAME_DATA_DIR, else "data" under the current directory.</summary>
        public static string persistentDataPath {
            get {
                var dir = Environment.GetEnvironmentVariable ("GAME_DATA_DIR");
                return Path.GetFullPath (string.IsNullOrEmpty (dir) ? "data" : dir);
            }
        }
    }

    /// <summary>Logging to the console.</summary>
    public static class Debug {
        /// <summary>Prints a message.</summary>
        public static void Log (object message) => Console.Out.WriteLine (message);

        /// <summary>Prints a warning.</summary>
        public static void LogWarning (object message) => Console.Out.WriteLine ("Warning: " + message);

        /// <summary>Prints a formatted warning.</summary>
        public static void LogWarningFormat (string format, params object[] args) => LogWarning (string.Format (format, args));

        /// <summary>Prints an error.</summary>
        public static void LogError (object message) => Console.Out.WriteLine ("Error: " + message);
    }

    /// <summary>Settings kept in PlayerPrefs.json in Application.persistentDataPath, saved on every Set.</summary>
    public static class PlayerPrefs {
        static Dictionary<string, object> _data;
        static string _dir;

        static Dictionary<string, object> Data {
            get {
                var dir = Application.persistentDataPath;
                if (_data == null || dir != _dir) {
                    _dir = dir;
                    var file = Path.Combine (dir, "PlayerPrefs.json");
                    _data = File.Exists (file) ? JsonConvert.DeserializeObject<Dictionary<string, object>> (File.ReadAllText (file)) : null;
                    _data = _data ?? new Dictionary<string, object> ();
                }
                return _data;
            }
        }

        internal static void Forget () => _data = null;

        static void Set (string key, object value) {
            Data[key] = value;
            Save ();
        }

        /// <summary>Writes the file.</summary>
        public static void Save () {
            var data = Data;
            Directory.CreateDirectory (_dir);
            File.WriteAllText (Path.Combine (_dir, "PlayerPrefs.json"), JsonConvert.SerializeObject (data));
        }

        /// <summary>Stored string or the default.</summary>
        public static string GetString (string key, string defaultValue = "") => Data.TryGetValue (key, out var v) && v is string s ? s : defaultValue;

        /// <summary>Stores a string.</summary>
        public static void SetString (string key, string value) => Set (key, value);

        /// <summary>Stored int or the default.</summary>
        public static int GetInt (string key, int defaultValue = 0) => Data.TryGetValue (key, out var v) && v is long l ? (int) l : defaultValue;

        /// <summary>Stores an int.</summary>
        public static void SetInt (string key, int value) => Set (key, (long) value);

    }

    /// <summary>Loads shipped text assets, registered prefabs and placeholder art.</summary>
    public static class Resources {
        static readonly Dictionary<string, Object> Placeholders = new Dictionary<string, Object> ();

        /// <summary>The asset at path as a T, or null.</summary>
        public static T Load<T> (string path) where T : Object {
            if (EngineLoop.prefabs.TryGetValue (path, out var go)) {
                return go is T g ? g : go.GetComponent<T> ();
            }
            var type = typeof (T);
            if (type == typeof (TextAsset)) {
                var file = Path.Combine (AppContext.BaseDirectory, "Resources", path + ".txt");
                return File.Exists (file) ? new TextAsset (File.ReadAllText (file)) { name = Path.GetFileName (path) } as T : null;
            }
            if (type != typeof (Texture2D) && type != typeof (Texture) && type != typeof (AudioClip)) { return null; }
            var key = (type == typeof (AudioClip) ? "a:" : "t:") + path;
            if (!Placeholders.TryGetValue (key, out var asset)) {
                asset = type == typeof (AudioClip) ? new AudioClip () : (Object) new Texture2D ();
                asset.name = path;
                Placeholders[key] = asset;
            }
            return (T) asset;
        }
    }

    /// <summary>A text file asset.</summary>
    public class TextAsset : Object {
        internal TextAsset (string text) => this.text = text;

        /// <summary>The file's text.</summary>
        public string text { get; }
    }

    /// <summary>Base of textures.</summary>
    public class Texture : Object { }

    /// <summary>An image (a blank placeholder here).</summary>
    public class Texture2D : Texture {
        internal Texture2D () { }
    }

    /// <summary>A sound (a blank placeholder here).</summary>
    public class AudioClip : Object {
        internal AudioClip () { }
    }

    /// <summary>A material holding named textures.</summary>
    public class Material : Object {
        readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture> ();

        internal Material () { }

        /// <summary>Copy of another material.</summary>
        public Material (Material source) {
            objName = source.objName;
            _textures = new Dictionary<string, Texture> (source._textures);
        }

        /// <summary>Sets a named texture.</summary>
        public void SetTexture (string name, Texture value) => _textures[name] = value;
    }
}
