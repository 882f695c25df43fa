using System;
using System.Reflection;
using LeopotamGroup.NguiExtensions;
using UnityEngine;

namespace Host {
    /// <summary>
    /// Small helpers that make scene objects as the Inspector would: named objects, labels,
    /// buttons wired to handlers, sliders, and private fields set by name.
    /// </summary>
    static class Build {
        /// <summary>An inactive root object: its components wake when it is activated at the end.</summary>
        public static GameObject Root (string name) {
            var go = new GameObject (name);
            go.SetActive (false);
            return go;
        }

        /// <summary>A child object at a local position.</summary>
        public static GameObject Obj (GameObject parent, string name, float x = 0f, float y = 0f, float z = 0f) {
            var go = new GameObject (name);
            go.transform.SetParent (parent.transform, false);
            go.transform.localPosition = new Vector3 (x, y, z);
            return go;
        }

        /// <summary>A child object holding a component of type T.</summary>
        public static T Add<T> (GameObject parent, string name) where T : Component {
            return Obj (parent, name).AddComponent<T> ();
        }

        /// <summary>A label showing a text, or the text of a localization key.</summary>
        public static UILabel Label (GameObject parent, string name, string text = "", string key = null) {
            var label = Add<UILabel> (parent, name);
            label.text = text;
            if (key != null) {
                label.gameObject.AddComponent<UILocalize2> ().Key = key;
            }
            return label;
        }

        /// <summary>A button calling handler on click, with a child label (its text, or a localization key).</summary>
        public static UIButton Button (GameObject parent, string name, EventDelegate.Callback handler = null, string text = null, string key = null) {
            var button = Add<UIButton> (parent, name);
            if (handler != null) {
                button.onClick.Add (new EventDelegate (handler));
            }
            Label (button.gameObject, "Label", text ?? name, key);
            return button;
        }

        /// <summary>A slider calling handler when its value changes.</summary>
        public static UISlider Slider (GameObject parent, string name, EventDelegate.Callback handler = null) {
            var slider = Add<UISlider> (parent, name);
            if (handler != null) {
                slider.onChange.Add (new EventDelegate (handler));
            }
            return slider;
        }

        /// <summary>A progress bar with a foreground sprite.</summary>
        public static UIProgressBar Bar (GameObject parent, string name) {
            var bar = Add<UIProgressBar> (parent, name);
            bar.foregroundWidget = Add<UISprite> (bar.gameObject, "Foreground");
            return bar;
        }

        /// <summary>An object that starts hidden.</summary>
        public static GameObject Hidden (GameObject parent, string name) {
            var go = Obj (parent, name);
            go.SetActive (false);
            return go;
        }

        /// <summary>Sets a field by name, private ones too (a [SerializeField] set in the Inspector).</summary>
        public static void Set (object target, string field, object value) {
            for (var type = target.GetType (); type != null; type = type.BaseType) {
                var info = type.GetField (field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (info != null) {
                    info.SetValue (target, value);
                    return;
                }
            }
            throw new MissingFieldException (target.GetType ().Name, field);
        }

        /// <summary>A sound (a blank placeholder named after its path).</summary>
        public static AudioClip Clip (string path) {
            return Resources.Load<AudioClip> (path);
        }
    }
}
