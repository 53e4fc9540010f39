using UnityEngine;

/// <summary>Intersection tests of rays with simple shapes; distances are in units of the ray direction's length.</summary>
public static class Collisions
{
    /// <summary>Where the ray hits the disc (center, normal, radius), if it does, in front of the origin.</summary>
    public static bool RayIntersectsCircle(ref Vector3 origin, ref Vector3 direction, ref Vector3 center, ref Vector3 normal, float radius, out float distance)
    {
        float facing = Vector3.Dot(direction, normal);
        distance = Mathf.Abs(facing) > 1e-6f ? Vector3.Dot(center - origin, normal) / facing : -1f;
        return distance >= 0f && (origin + direction * distance - center).sqrMagnitude <= radius * radius;
    }

    /// <summary>Position of the point's projection on the line through a and b: 0 at a, 1 at b (not clamped).</summary>
    public static float PointLineInterpolator(ref Vector3 a, ref Vector3 b, ref Vector3 point)
    {
        Vector3 line = b - a;
        float lengthSq = line.sqrMagnitude;
        return lengthSq > 0f ? Vector3.Dot(point - a, line) / lengthSq : 0f;
    }
}

public static class Collisions2D
{
    /// <summary>Where the ray (unit direction) first meets the circle in front of the origin (its way out when starting inside).</summary>
    public static bool RayIntersectsCircle(ref Vector2 origin, ref Vector2 direction, ref Vector2 center, float radius, out float distance)
    {
        Vector2 offset = origin - center;
        float b = Vector2.Dot(offset, direction);
        float discriminant = b * b - (offset.sqrMagnitude - radius * radius);
        distance = -1f;
        if (discriminant < 0f)
            return false;
        float root = Mathf.Sqrt(discriminant);
        distance = -b - root >= 0f ? -b - root : -b + root;
        return distance >= 0f;
    }
}
