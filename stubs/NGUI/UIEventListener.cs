// Stand-in for NGUI's UIEventListener and UICamera (input events), written for this project.
using UnityEngine;

/// <summary>Turns the input messages an object gets into delegate calls.</summary>
public class UIEventListener : MonoBehaviour {
    /// <summary>Handler with the object.</summary>
    public delegate void VoidDelegate (GameObject go);

    /// <summary>Handler with the object and a flag.</summary>
    public delegate void BoolDelegate (GameObject go, bool state);

    /// <summary>Handler with the object and a movement.</summary>
    public delegate void VectorDelegate (GameObject go, Vector2 delta);

    /// <summary>Called on click.</summary>
    public VoidDelegate onClick;

    /// <summary>Called on press (true) and release (false).</summary>
    public BoolDelegate onPress;

    /// <summary>Called while dragged, with the movement.</summary>
    public VectorDelegate onDrag;

    /// <summary>The object's listener, added when it has none.</summary>
    public static UIEventListener Get (GameObject go) {
        var listener = go.GetComponent<UIEventListener> ();
        return listener != null ? listener : go.AddComponent<UIEventListener> ();
    }

    void OnClick () {
        if (onClick != null) {
            onClick (gameObject);
        }
    }

    void OnPress (bool state) {
        if (onPress != null) {
            onPress (gameObject, state);
        }
    }

    void OnDrag (Vector2 delta) {
        if (onDrag != null) {
            onDrag (gameObject, delta);
        }
    }
}

/// <summary>The UI input source.</summary>
public static class UICamera {
    /// <summary>World point of the finger.</summary>
    public static Vector3 lastWorldPosition;

    /// <summary>Sends an input message (OnClick, OnPress, OnDrag) to the object's components, if it is active.</summary>
    public static void Notify (GameObject go, string funcName, object obj) {
        if (go != null && go.activeInHierarchy) {
            go.SendMessage (funcName, obj, SendMessageOptions.DontRequireReceiver);
        }
    }
}
