using UnityEngine.UI;

/// <summary>Raw image showing a texture loaded at runtime (the map images of the island levels).</summary>
public class StreamingImage : RawImage
{
}
