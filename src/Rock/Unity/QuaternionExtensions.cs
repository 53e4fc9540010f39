using UnityEngine;

// Axes, tests and spline interpolation on rotations.
public static class QuaternionExtensions
{
    public static Vector3 GetForward(this Quaternion q) => q * Vector3.forward;
    public static Vector3 GetUp(this Quaternion q) => q * Vector3.up;

    // The default (all zero) quaternion, which stands for "no rotation recorded".
    public static bool IsZero(this Quaternion q) => q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f;

    // Limits the rotation around the X axis (pitch) to the range in degrees.
    public static Quaternion ClampAngleX(this Quaternion q, float min, float max)
    {
        q.x /= q.w;
        q.y /= q.w;
        q.z /= q.w;
        q.w = 1f;
        float angle = Mathf.Clamp(2f * Mathf.Rad2Deg * Mathf.Atan(q.x), min, max);
        q.x = Mathf.Tan(0.5f * Mathf.Deg2Rad * angle);
        return q.normalized;
    }

    // Control points for squad interpolation between q1 and q2, with q0 and q3 as their neighbours.
    public static void SquadSetup(Quaternion q0, Quaternion q1, Quaternion q2, Quaternion q3, out Quaternion a, out Quaternion b, out Quaternion c)
    {
        q2 = Quaternion.Dot(q1, q2) < 0f ? Negate(q2) : q2;
        q0 = Quaternion.Dot(q0, q1) < 0f ? Negate(q0) : q0;
        q3 = Quaternion.Dot(q2, q3) < 0f ? Negate(q3) : q3;
        var inv1 = Quaternion.Inverse(q1);
        var inv2 = Quaternion.Inverse(q2);
        a = q1 * Exp(Scale(Add(Log(inv1 * q0), Log(inv1 * q2)), -0.25f));
        b = q2 * Exp(Scale(Add(Log(inv2 * q1), Log(inv2 * q3)), -0.25f));
        c = q2;
    }

    // Spherical quadrangle interpolation from q1 (t = 0) to c (t = 1) with the control points of SquadSetup.
    public static Quaternion Squad(Quaternion q1, Quaternion a, Quaternion b, Quaternion c, float t)
    {
        return Quaternion.SlerpUnclamped(Quaternion.SlerpUnclamped(q1, c, t), Quaternion.SlerpUnclamped(a, b, t), 2f * t * (1f - t));
    }

    private static Quaternion Negate(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, -q.w);
    private static Quaternion Add(Quaternion a, Quaternion b) => new Quaternion(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
    private static Quaternion Scale(Quaternion q, float s) => new Quaternion(q.x * s, q.y * s, q.z * s, q.w * s);

    private static Quaternion Log(Quaternion q)
    {
        float sin = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z);
        float k = sin > 1e-6f ? Mathf.Atan2(sin, q.w) / sin : 1f;
        return new Quaternion(q.x * k, q.y * k, q.z * k, 0f);
    }

    private static Quaternion Exp(Quaternion q)
    {
        float angle = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z);
        float k = angle > 1e-6f ? Mathf.Sin(angle) / angle : 1f;
        return new Quaternion(q.x * k, q.y * k, q.z * k, Mathf.Cos(angle));
    }
}
