// Stand-in for NGUI's UIButton and EventDelegate, written for this project.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A method to call, kept in the event lists of buttons and sliders.</summary>
public class EventDelegate {
    /// <summary>Kind of method an EventDelegate calls.</summary>
    public delegate void Callback ();

    readonly Callback _callback;

    /// <summary>Wraps a method.</summary>
    public EventDelegate (Callback callback) {
        _callback = callback;
    }

    /// <summary>Calls every delegate of the list in order.</summary>
    public static void Execute (List<EventDelegate> list) {
        foreach (var item in list.ToArray ()) {
            if (item._callback != null) {
                item._callback ();
            }
        }
    }
}

/// <summary>A button: a click runs onClick.</summary>
public class UIButton : MonoBehaviour {
    /// <summary>The button whose onClick is running, else null.</summary>
    public static UIButton current;

    /// <summary>Called on click.</summary>
    public List<EventDelegate> onClick = new List<EventDelegate> ();

    /// <summary>A disabled button ignores clicks.</summary>
    public bool isEnabled = true;

    void OnClick () {
        if (isEnabled) {
            var previous = current;
            current = this;
            try {
                EventDelegate.Execute (onClick);
            } finally {
                current = previous;
            }
        }
    }
}
