using UnityEngine;

/// <summary>Debug shapes drawn with Debug.DrawLine (visible in the scene view).</summary>
public static class DebugExtension
{
    /// <summary>The edges of an axis aligned box.</summary>
    public static void DrawCube(Vector3 center, Vector3 size, Color? color = null, float duration = 0f)
    {
        Vector3 e = size * 0.5f;
        Color c = color ?? Color.white;
        for (int i = 0; i < 4; i++)
        {
            // The four edges along each axis, at the corners of the face across it.
            float a = (i & 1) == 0 ? -1f : 1f, b = (i & 2) == 0 ? -1f : 1f;
            Debug.DrawLine(center + Vector3.Scale(e, new Vector3(-1f, a, b)), center + Vector3.Scale(e, new Vector3(1f, a, b)), c, duration);
            Debug.DrawLine(center + Vector3.Scale(e, new Vector3(a, -1f, b)), center + Vector3.Scale(e, new Vector3(a, 1f, b)), c, duration);
            Debug.DrawLine(center + Vector3.Scale(e, new Vector3(a, b, -1f)), center + Vector3.Scale(e, new Vector3(a, b, 1f)), c, duration);
        }
    }
}
