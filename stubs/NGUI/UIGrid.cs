// Stand-in for NGUI's UIGrid, written for this project.
using UnityEngine;

/// <summary>Lays its active children out one under another.</summary>
public class UIGrid : MonoBehaviour {
    /// <summary>Distance between rows.</summary>
    public float cellHeight = 50f;

    /// <summary>Places the active children in order, from the top down.</summary>
    public void Reposition () {
        var row = 0;
        for (int i = 0; i < transform.childCount; i++) {
            var child = transform.GetChild (i);
            if (child.gameObject.activeSelf) {
                child.localPosition = new Vector3 (0f, -row * cellHeight, 0f);
                row++;
            }
        }
    }
}
