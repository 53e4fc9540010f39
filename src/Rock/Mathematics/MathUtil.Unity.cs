using UnityEngine;

public static partial class MathUtil
{
    public static bool WithinEpsilon(Vector3 a, Vector3 b, float epsilon) => (a - b).sqrMagnitude <= epsilon * epsilon;

    public static Vector2 ClampToRect(Vector2 position, Rect rect) => new Vector2(Mathf.Clamp(position.x, rect.xMin, rect.xMax), Mathf.Clamp(position.y, rect.yMin, rect.yMax));

    // Moves a point outside the (super)ellipse inscribed in the rect onto it, towards the rect's center.
    // 'exponent' 2 gives an ellipse, higher values get closer to the rect.
    public static Vector2 ClampToEllipse(Vector2 position, Rect rect, float exponent)
    {
        if (exponent <= 0f) exponent = 2f;
        Vector2 radius = rect.size * 0.5f;
        Vector2 offset = position - rect.center;
        if (radius.x <= 0f || radius.y <= 0f) return rect.center;
        float distance = Mathf.Pow(Mathf.Pow(Mathf.Abs(offset.x / radius.x), exponent) + Mathf.Pow(Mathf.Abs(offset.y / radius.y), exponent), 1f / exponent);
        return distance > 1f ? rect.center + offset / distance : position;
    }
}
