using Unity.Mathematics;

/// <summary>Ray tests that burst compiled sub trigger shapes run.</summary>
public static class PhysicsHelper
{
    /// <summary>
    /// Ray against the box from min to max, in the space the matrix takes the ray into: the distances along the ray
    /// where it enters (negative when it starts inside) and leaves the box.
    /// </summary>
    public static bool Intersect(float3 origin, float3 direction, float4x4 matrix, float3 min, float3 max, out float near, out float far)
    {
        float3 o = math.transform(matrix, origin);
        float3 d = math.transform(matrix, origin + direction) - o;
        near = float.NegativeInfinity;
        far = float.PositiveInfinity;
        return Slab(o.x, d.x, min.x, max.x, ref near, ref far) && Slab(o.y, d.y, min.y, max.y, ref near, ref far)
            && Slab(o.z, d.z, min.z, max.z, ref near, ref far) && far >= 0f;
    }

    private static bool Slab(float origin, float direction, float min, float max, ref float near, ref float far)
    {
        if (math.abs(direction) < 1e-8f)
            return origin >= min && origin <= max;
        float t0 = (min - origin) / direction, t1 = (max - origin) / direction;
        near = math.max(near, math.min(t0, t1));
        far = math.min(far, math.max(t0, t1));
        return near <= far;
    }
}
