using UnityEngine;

/// <summary>
/// Marker that indicates visual-only in-editor camera placement
/// </summary>
[ExecuteAlways]
public class ToolHandsPreview : MonoBehaviour
{
    public const string Label = "HandsPreview";
}
