using System;
using UnityEngine;

// Immediate-mode GUI drawing helpers.
public static class GUIHelper
{
    // Starts a group that clips to the rect, positions within it being relative to it; disposing it ends the group.
    public static ClipGroup BeginClipGroup(Rect position)
    {
        GUI.BeginGroup(position);
        return default;
    }

    public static void DrawLine(Vector2 from, Vector2 to, Color color)
    {
        GL.Begin(GL.LINES);
        GL.Color(color);
        GL.Vertex(from);
        GL.Vertex(to);
        GL.End();
    }

    public struct ClipGroup : IDisposable
    {
        public void Dispose() => GUI.EndGroup();
    }
}
