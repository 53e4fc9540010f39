using System;
using UnityEngine;

/// <summary>Spline evaluation: cubic Bezier and Hermite segments, smooth Bezier control points through knots, quadratic Bezier sampling.</summary>
public static class Spline
{
    /// <summary>Point of the cubic Bezier segment from a to b with control points c1, c2; the tangent is the derivative there.</summary>
    public static Vector3 Bezier(float t, ref Vector3 a, ref Vector3 c1, ref Vector3 c2, ref Vector3 b, out Vector3 tangent)
    {
        float u = 1f - t;
        tangent = 3f * u * u * (c1 - a) + 6f * u * t * (c2 - c1) + 3f * t * t * (b - c2);
        return u * u * u * a + 3f * u * u * t * c1 + 3f * u * t * t * c2 + t * t * t * b;
    }

    /// <summary>
    /// Point of the Hermite segment from a to b, between the points before (p0) and after (p3): the tangent at a is
    /// tensionA times (b - p0), at b tensionB times (p3 - a) (0.5 makes a Catmull-Rom spline).
    /// </summary>
    public static Vector3 Hermite(float t, ref Vector3 p0, ref Vector3 a, ref Vector3 b, ref Vector3 p3, out Vector3 tangent, float tensionA, float tensionB)
    {
        Vector3 m0 = tensionA * (b - p0), m1 = tensionB * (p3 - a);
        float t2 = t * t, t3 = t2 * t;
        tangent = (6f * t2 - 6f * t) * a + (3f * t2 - 4f * t + 1f) * m0 + (-6f * t2 + 6f * t) * b + (3f * t2 - 2f * t) * m1;
        return (2f * t3 - 3f * t2 + 1f) * a + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * b + (t3 - t2) * m1;
    }

    /// <summary>Control points of the smooth (C2) cubic Bezier spline through the first <paramref name="count"/> knots: one pair per segment.</summary>
    public static void CalculateControlPoints(Vector3[] knots, int count, ref Vector3[] control1, ref Vector3[] control2)
    {
        int n = count - 1;
        if (n < 1)
            return;
        ArrayHelper.EnsureCapacity(ref control1, n);
        ArrayHelper.EnsureCapacity(ref control2, n);
        if (n == 1)
        {
            control1[0] = (2f * knots[0] + knots[1]) / 3f;
            control2[0] = 2f * control1[0] - knots[0];
            return;
        }
        // First control points from the tridiagonal system of the C2 conditions (Thomas algorithm), then the second ones.
        var factors = new float[n];
        float b = 2f;
        control1[0] = (knots[0] + 2f * knots[1]) / b;
        for (int i = 1; i < n; i++)
        {
            factors[i] = 1f / b;
            b = (i < n - 1 ? 4f : 3.5f) - factors[i];
            Vector3 rhs = i < n - 1 ? 4f * knots[i] + 2f * knots[i + 1] : (8f * knots[n - 1] + knots[n]) / 2f;
            control1[i] = (rhs - control1[i - 1]) / b;
        }
        for (int i = 1; i < n; i++)
            control1[n - i - 1] -= factors[n - i] * control1[n - i];
        for (int i = 0; i < n - 1; i++)
            control2[i] = 2f * knots[i + 1] - control1[i + 1];
        control2[n - 1] = (knots[n] + control1[n - 1]) / 2f;
    }

    /// <summary>
    /// Samples the quadratic Bezier curve from a to b (control point c) in 2^subdivisions steps: each point after a is
    /// added with the length of its step in w. Returns the length of the curve.
    /// </summary>
    public static float SubdivideBezier(ref Vector3 a, ref Vector3 c, ref Vector3 b, int subdivisions, List<Vector4> curve)
    {
        int steps = 1 << subdivisions;
        float length = 0f;
        Vector3 previous = a;
        for (int i = 1; i <= steps; i++)
        {
            float t = i / (float)steps, u = 1f - t;
            Vector3 point = u * u * a + 2f * u * t * c + t * t * b;
            float step = Vector3.Distance(previous, point);
            curve.Add(new Vector4(point.x, point.y, point.z, step));
            length += step;
            previous = point;
        }
        return length;
    }
}
