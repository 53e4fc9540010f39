using UnityEngine;

/// <summary>Wire shapes the gizmos lack, drawn with lines: circles, arcs and capsules.</summary>
public static class GizmoExtension
{
    public static void DrawCircle(Vector3 center, Vector3 normal, float radius, int segments = 32)
    {
        DrawArc(center, Vector3.Cross(normal, Perpendicular(normal)).normalized * radius, normal, 0f, 360f, segments);
    }

    /// <summary>Arc of the vector turned around the normal from minAngle to maxAngle (degrees), closed by lines to the center.</summary>
    public static void DrawSemiCircle(Vector3 center, Vector3 vector, Vector3 normal, float minAngle, float maxAngle, int segments = 16)
    {
        DrawArc(center, vector, normal, minAngle, maxAngle, segments);
        Gizmos.DrawLine(center, center + Quaternion.AngleAxis(minAngle, normal) * vector);
        Gizmos.DrawLine(center, center + Quaternion.AngleAxis(maxAngle, normal) * vector);
    }

    public static void DrawCapsule(Vector3 bottom, Vector3 top, float radius)
    {
        Vector3 axis = top - bottom;
        Vector3 up = axis.sqrMagnitude > 0f ? axis.normalized : Vector3.up;
        Vector3 side = Perpendicular(up).normalized * radius;
        Vector3 front = Vector3.Cross(up, side);
        DrawCircle(bottom, up, radius);
        DrawCircle(top, up, radius);
        foreach (var offset in new[] { side, -side, front, -front })
            Gizmos.DrawLine(bottom + offset, top + offset);
        DrawArc(top, side, front, 0f, -180f, 16);
        DrawArc(top, front, side, 0f, 180f, 16);
        DrawArc(bottom, side, front, 0f, 180f, 16);
        DrawArc(bottom, front, side, 0f, -180f, 16);
    }

    private static void DrawArc(Vector3 center, Vector3 vector, Vector3 normal, float minAngle, float maxAngle, int segments)
    {
        Vector3 previous = center + Quaternion.AngleAxis(minAngle, normal) * vector;
        for (int i = 1; i <= segments; i++)
        {
            Vector3 next = center + Quaternion.AngleAxis(Mathf.Lerp(minAngle, maxAngle, i / (float)segments), normal) * vector;
            Gizmos.DrawLine(previous, next);
            previous = next;
        }
    }

    private static Vector3 Perpendicular(Vector3 v) => Mathf.Abs(v.x) > Mathf.Abs(v.z) ? new Vector3(-v.y, v.x, 0f) : new Vector3(0f, -v.z, v.y);
}
