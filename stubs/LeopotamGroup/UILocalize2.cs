// Stand-in for LeopotamGroup's UILocalize2 and FixRtl (LeopotamGroup.NguiExtensions), written for this project.
using UnityEngine;

namespace LeopotamGroup.NguiExtensions {
    /// <summary>Sets its UILabel's text from a localization key, again when the language changes.</summary>
    public sealed class UILocalize2 : MonoBehaviour {
        /// <summary>Localization key.</summary>
        public string Key;

        void OnEnable () {
            Localization.onLocalize += Apply;
            Apply ();
        }

        void OnDisable () {
            Localization.onLocalize -= Apply;
        }

        void Apply () {
            var label = GetComponent<UILabel> ();
            if (label != null && !string.IsNullOrEmpty (Key)) {
                label.text = Localization.Get (Key).FixRtl ();
            }
        }

        /// <summary>Text with right-to-left (Hebrew or Arabic) letters reversed, other text as is; option has no effect here.</summary>
        public static string FixRtl (string text, bool option = false) {
            if (text == null) {
                return null;
            }
            foreach (var c in text) {
                if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF')) {
                    var chars = text.ToCharArray ();
                    System.Array.Reverse (chars);
                    return new string (chars);
                }
            }
            return text;
        }
    }

    /// <summary>String form of UILocalize2.FixRtl.</summary>
    public static class RtlStringExtensions {
        /// <summary>See UILocalize2.FixRtl.</summary>
        public static string FixRtl (this string text, bool option = false) {
            return UILocalize2.FixRtl (text, option);
        }
    }
}
