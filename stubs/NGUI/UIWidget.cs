// Stand-in for NGUI's widgets (UIWidget, UILabel, UISprite, UITexture), written for this project.
using UnityEngine;

/// <summary>A drawn UI element with a colour.</summary>
public class UIWidget : MonoBehaviour {
    /// <summary>Tint and alpha.</summary>
    public Color color = Color.white;
}

/// <summary>A text label.</summary>
public class UILabel : UIWidget {
    /// <summary>Shown text.</summary>
    public string text = string.Empty;
}

/// <summary>A sprite from an atlas, chosen by name.</summary>
public class UISprite : UIWidget {
    /// <summary>Name of the shown sprite.</summary>
    public string spriteName;
}

/// <summary>A widget showing a texture.</summary>
public class UITexture : UIWidget {
    /// <summary>Shown texture.</summary>
    public Texture mainTexture;
}
