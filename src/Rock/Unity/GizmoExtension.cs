using UnityEngine;

// Gizmo shapes that Gizmos lacks, drawn in lines with the current Gizmos color and matrix.
public static class GizmoExtension
{
    public static void DrawCircle(Vector3 center, Vector3 normal, float radius)
    {
        DrawArc(center, normal.Perpendicular().normalized * radius, normal, 0f, 360f, 32);
    }

    // The arc of 'from' (a radius) turned about the normal from minAngle to maxAngle degrees, closed to the center.
    public static void DrawSemiCircle(Vector3 center, Vector3 from, Vector3 normal, float minAngle, float maxAngle, int segments = 16)
    {
        Gizmos.DrawLine(center, center + Quaternion.AngleAxis(minAngle, normal) * from);
        Gizmos.DrawLine(center, center + Quaternion.AngleAxis(maxAngle, normal) * from);
        DrawArc(center, from, normal, minAngle, maxAngle, segments);
    }

    public static void DrawCapsule(Vector3 bottom, Vector3 top, float radius)
    {
        Gizmos.DrawWireSphere(bottom, radius);
        Gizmos.DrawWireSphere(top, radius);
        Vector3 axis = (top - bottom).normalized;
        Vector3 side = axis.Perpendicular().normalized * radius, side2 = Vector3.Cross(axis, side);
        Gizmos.DrawLine(bottom + side, top + side);
        Gizmos.DrawLine(bottom - side, top - side);
        Gizmos.DrawLine(bottom + side2, top + side2);
        Gizmos.DrawLine(bottom - side2, top - side2);
    }

    private static void DrawArc(Vector3 center, Vector3 from, Vector3 normal, float minAngle, float maxAngle, int segments)
    {
        Vector3 previous = Quaternion.AngleAxis(minAngle, normal) * from;
        for (int i = 1; i <= segments; i++)
        {
            Vector3 next = Quaternion.AngleAxis(Mathf.Lerp(minAngle, maxAngle, i / (float)segments), normal) * from;
            Gizmos.DrawLine(center + previous, center + next);
            previous = next;
        }
    }
}
