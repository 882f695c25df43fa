// Stand-in for NGUI's NGUITools helpers, written for this project.
using UnityEngine;

/// <summary>UI helpers.</summary>
public static class NGUITools {
    /// <summary>Volume of UI sounds, 0 to 1.</summary>
    public static float soundVolume { get; set; } = 1f;

    /// <summary>The active camera whose object is on the given layer, or null.</summary>
    public static Camera FindCameraForLayer (int layer) {
        foreach (var camera in Object.FindObjectsOfType<Camera> ()) {
            if (camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.layer == layer) {
                return camera;
            }
        }
        return null;
    }
}
