/*
 * The two-result overload works in the vertical plane through origin and target, using horizontal
 * distance x and height delta.y, and solves tan θ = (v² ∓ √(v⁴ − g(gx² + 2yv²))) / (gx) for the
 * low and high angle. Solve turns each angle into a direction, a flight time and an apex. The
 * short overload just picks one of the two.
 */
using UnityEngine;

/// <summary>Launch directions taking a body thrown at a speed under gravity (negative: down) to the target, low and high; false when out of reach.</summary>
public static class BallisticCurve
{
    public static bool CalculateDirection(Vector3 origin, Vector3 target, float speed, float gravity, bool high, out Vector3 direction, out float duration)
    {
        bool valid = CalculateDirection(origin, target, speed, gravity, out var low, out float lowDuration, out _, out var highDirection, out float highDuration, out _);
        direction = high ? highDirection : low;
        duration = high ? highDuration : lowDuration;
        return valid;
    }

    public static bool CalculateDirection(Vector3 origin, Vector3 target, float speed, float gravity,
        out Vector3 direction, out float duration, out Vector3 apex, out Vector3 direction2, out float duration2, out Vector3 apex2)
    {
        Vector3 delta = target - origin;
        Vector3 horizontal = new Vector3(delta.x, 0f, delta.z);
        float x = horizontal.magnitude, g = -gravity, v2 = speed * speed;
        // For a target straight above or below, the direction defaults to forward and x is clamped
        // so that later divisions stay finite.
        horizontal = x > 1e-4f ? horizontal / x : Vector3.forward;
        x = Mathf.Max(x, 1e-4f);
        // Example: speed 10, gravity -10 (g = 10), x = 5, y = 0 give 10000 − 10·250 = 7500 and a
        // root of about 86.6, so tan θ is about 0.268 (15°) or 3.73 (75°).
        float discriminant = v2 * v2 - g * (g * x * x + 2f * delta.y * v2);
        if (speed <= 0f || discriminant < 0f)
        {
            direction = direction2 = apex = apex2 = default;
            duration = duration2 = 0f;
            return false;
        }
        // Zero or upward gravity uses a straight line, reaching the target at distance divided by
        // speed.
        if (g <= 0f)
        {
            direction = direction2 = delta.normalized;
            duration = duration2 = delta.magnitude / speed;
            apex = apex2 = delta.y > 0f ? delta : Vector3.zero;
            return true;
        }
        float root = Mathf.Sqrt(discriminant);
        Solve(horizontal, x, speed, g, Mathf.Atan2(v2 - root, g * x), out direction, out duration, out apex);
        Solve(horizontal, x, speed, g, Mathf.Atan2(v2 + root, g * x), out direction2, out duration2, out apex2);
        return true;
    }

    private static void Solve(Vector3 horizontal, float x, float speed, float g, float angle, out Vector3 direction, out float duration, out Vector3 apex)
    {
        float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
        direction = horizontal * cos + Vector3.up * sin;
        // For the 15° example this gives 5 / (10 · 0.966), about 0.52 s.
        duration = x / (speed * cos);
        // Clamped at zero for downward launches; the apex is an offset from the origin, not a
        // world position.
        float apexTime = Mathf.Max(0f, speed * sin / g);
        apex = horizontal * (speed * cos * apexTime) + Vector3.up * (speed * sin * apexTime - 0.5f * g * apexTime * apexTime);
    }
}
