using UnityEngine;

// Component-wise helpers on 2D vectors.
public static class Vector2Extensions
{
    public static Vector2 Ceil(this Vector2 v) => new Vector2(Mathf.Ceil(v.x), Mathf.Ceil(v.y));
    public static Vector2 Floor(this Vector2 v) => new Vector2(Mathf.Floor(v.x), Mathf.Floor(v.y));
    public static Vector2 Clamp(this Vector2 v, Vector2 min, Vector2 max) => Vector2.Min(Vector2.Max(v, min), max);
    public static Vector2I ToVector2I(this Vector2 v) => new Vector2I(v);

    // Rotates counterclockwise by the angle in degrees.
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad, sin = Mathf.Sin(rad), cos = Mathf.Cos(rad);
        return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
    }

    // Moves each component towards the target on its own, by at most the matching component of maxDelta.
    public static Vector2 MoveTowardsSeparate(this Vector2 current, Vector2 target, Vector2 maxDelta)
    {
        return new Vector2(Mathf.MoveTowards(current.x, target.x, maxDelta.x), Mathf.MoveTowards(current.y, target.y, maxDelta.y));
    }
}
