// Stand-in for NGUI's UIProgressBar and UISlider, written for this project.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A bar showing a value from 0 to 1.</summary>
public class UIProgressBar : MonoBehaviour {
    /// <summary>The bar whose onChange is running, else null.</summary>
    public static UIProgressBar current;

    /// <summary>Called when the value changes.</summary>
    public List<EventDelegate> onChange = new List<EventDelegate> ();

    /// <summary>The filled part of the bar.</summary>
    public UIWidget foregroundWidget;

    float _value = 1f;

    /// <summary>Value from 0 to 1; a change runs onChange with current set to this bar.</summary>
    public float value {
        get { return _value; }
        set {
            value = Mathf.Clamp01 (value);
            if (value != _value) {
                _value = value;
                var previous = current;
                current = this;
                try {
                    EventDelegate.Execute (onChange);
                } finally {
                    current = previous;
                }
            }
        }
    }
}

/// <summary>A progress bar that the player can drag.</summary>
public class UISlider : UIProgressBar {
}
