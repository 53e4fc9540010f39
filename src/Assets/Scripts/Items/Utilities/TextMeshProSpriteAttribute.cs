using UnityEngine;

/// <summary>The string field names a sprite of the TextMeshPro sprite assets (picked from them in the inspector).</summary>
public class TextMeshProSpriteAttribute : PropertyAttribute
{
}
