// Stand-in for NGUI's tweens (UITweener, TweenPosition, TweenAlpha), written for this project.
using UnityEngine;

/// <summary>Animates from a start to an end over duration seconds while enabled, then stops.</summary>
public abstract class UITweener : MonoBehaviour {
    /// <summary>Length in seconds.</summary>
    public float duration = 1f;

    float _factor;

    Transform _cachedTransform;

    /// <summary>The object's transform.</summary>
    public Transform cachedTransform {
        get {
            if (_cachedTransform == null) {
                _cachedTransform = transform;
            }
            return _cachedTransform;
        }
    }

    /// <summary>Goes back to the start.</summary>
    public void ResetToBeginning () {
        _factor = 0f;
        Sample (0f, false);
    }

    /// <summary>Plays on from where it is.</summary>
    public void PlayForward () {
        enabled = true;
    }

    /// <summary>Applies the state at factor (0 start, 1 end).</summary>
    public void Sample (float factor, bool isFinished) {
        OnUpdate (Mathf.Clamp01 (factor), isFinished);
    }

    /// <summary>Applies the state at factor.</summary>
    protected abstract void OnUpdate (float factor, bool isFinished);

    void Update () {
        _factor += duration > 0f ? Time.deltaTime / duration : 1f;
        if (_factor >= 1f) {
            _factor = 1f;
            Sample (1f, true);
            enabled = false;
        } else {
            Sample (_factor, false);
        }
    }
}

/// <summary>Moves the local position from one point to another.</summary>
public class TweenPosition : UITweener {
    /// <summary>Start position.</summary>
    public Vector3 from;

    /// <summary>End position.</summary>
    public Vector3 to;

    /// <inheritdoc/>
    protected override void OnUpdate (float factor, bool isFinished) {
        cachedTransform.localPosition = Vector3.Lerp (from, to, factor);
    }
}

/// <summary>Changes the alpha of the object's widget.</summary>
public class TweenAlpha : UITweener {
    /// <summary>Start alpha.</summary>
    public float from = 1f;

    /// <summary>End alpha.</summary>
    public float to = 1f;

    /// <inheritdoc/>
    protected override void OnUpdate (float factor, bool isFinished) {
        var widget = GetComponent<UIWidget> ();
        if (widget != null) {
            var color = widget.color;
            color.a = Mathf.Lerp (from, to, factor);
            widget.color = color;
        }
    }
}
