using UnityEngine;

/// <summary>How a binding is shown to the player: its names, or the TextMeshPro sprite of its key, and the mask image of the key's picture.</summary>
public struct InputBindingDescription
{
    public string DisplayName;
    public string ShortDisplayName;
    public string Sprite;
    public Sprite MaskImage;
}
