// Stand-in for LeopotamGroup's SoundManager (LeopotamGroup.FX), written for this project.
using System.Collections.Generic;
using LeopotamGroup.Common;
using UnityEngine;

namespace LeopotamGroup.FX {
    /// <summary>Sound effect channels.</summary>
    public enum SoundFXChannel {
        First,
        Second,
        Third
    }

    /// <summary>Music and sound effects, kept across scenes. There is no audio device: it keeps what plays and prints it.</summary>
    public sealed class SoundManager : UnitySingleton<SoundManager> {
        readonly Dictionary<SoundFXChannel, AudioClip> _channels = new Dictionary<SoundFXChannel, AudioClip> ();

        /// <summary>Volume of sound effects (0..1); at 0 effects are not played.</summary>
        public float SoundVolume { get; set; } = 1f;

        /// <summary>Volume of music (0..1); at 0 music is off after ValidateMusic.</summary>
        public float MusicVolume { get; set; } = 1f;

        /// <summary>Name of the music last asked for.</summary>
        public string Music { get; private set; }

        /// <summary>True when Music plays (set by PlayMusic and ValidateMusic).</summary>
        public bool IsMusicPlaying { get; private set; }

        protected override void OnConstruct () {
            DontDestroyOnLoad (gameObject);
        }

        /// <summary>The clip that plays on a channel, or null.</summary>
        public AudioClip GetPlayingFX (SoundFXChannel channel) {
            AudioClip clip;
            return _channels.TryGetValue (channel, out clip) ? clip : null;
        }

        /// <summary>Starts or stops the music to match MusicVolume.</summary>
        public void ValidateMusic () {
            var isPlaying = Music != null && MusicVolume > 0f;
            if (isPlaying != IsMusicPlaying) {
                IsMusicPlaying = isPlaying;
                Debug.Log (string.Format ("[sound] music {0} {1}", Music, isPlaying ? "on" : "off"));
            }
        }

        /// <summary>Plays the named music (silent while MusicVolume is 0).</summary>
        public void PlayMusic (string name) {
            Music = name;
            IsMusicPlaying = false;
            ValidateMusic ();
        }

        /// <summary>Plays a clip on a channel. A clip never ends by itself here, so each call replaces the channel's clip and forceInterrupt has no effect.</summary>
        public void PlayFX (AudioClip clip, SoundFXChannel channel, bool forceInterrupt = false) {
            if (clip == null || SoundVolume <= 0f) {
                return;
            }
            _channels[channel] = clip;
            Debug.Log (string.Format ("[sound] {0}: {1}", channel, clip.name));
        }

        /// <summary>Stops the channel's clip.</summary>
        public void StopFX (SoundFXChannel channel) {
            if (_channels.Remove (channel)) {
                Debug.Log (string.Format ("[sound] {0}: stop", channel));
            }
        }
    }
}
