using UnityEngine;

// Shapes that Debug lacks, drawn with Debug.DrawLine (which jobs may call too).
public static class DebugExtension
{
    // The twelve edges of the axis-aligned cube.
    public static void DrawCube(Vector3 center, Vector3 size)
    {
        for (int corner = 0; corner < 8; corner++)
            for (int axis = 1; axis < 8; axis <<= 1)
                if ((corner & axis) == 0)
                    Debug.DrawLine(Corner(center, size, corner), Corner(center, size, corner | axis));
    }

    private static Vector3 Corner(Vector3 center, Vector3 size, int corner) => center + 0.5f * new Vector3(
        (corner & 1) != 0 ? size.x : -size.x, (corner & 2) != 0 ? size.y : -size.y, (corner & 4) != 0 ? size.z : -size.z);
}
