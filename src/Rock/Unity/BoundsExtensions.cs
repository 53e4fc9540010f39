using UnityEngine;

// Bounds arithmetic: an empty start value, transforms and containment.
public static class BoundsExtensions
{
    // Bounds that contain nothing: encapsulating anything gives exactly that thing.
    public static Bounds Empty => new Bounds { center = Vector3.zero, extents = Vector3.negativeInfinity };

    public static bool IsEmpty(this Bounds bounds) => bounds.extents.x < 0f || bounds.extents.y < 0f || bounds.extents.z < 0f;

    // The axis-aligned bounds of the box carried by the matrix.
    public static Bounds Transform(this Bounds bounds, Matrix4x4 matrix)
    {
        var extents = bounds.extents;
        var size = new Vector3(
            Mathf.Abs(matrix.m00) * extents.x + Mathf.Abs(matrix.m01) * extents.y + Mathf.Abs(matrix.m02) * extents.z,
            Mathf.Abs(matrix.m10) * extents.x + Mathf.Abs(matrix.m11) * extents.y + Mathf.Abs(matrix.m12) * extents.z,
            Mathf.Abs(matrix.m20) * extents.x + Mathf.Abs(matrix.m21) * extents.y + Mathf.Abs(matrix.m22) * extents.z);
        return new Bounds(matrix.MultiplyPoint3x4(bounds.center), size * 2f);
    }

    public static Bounds Encapsulate(this Bounds bounds, Bounds other, Matrix4x4 otherToBounds)
    {
        bounds.Encapsulate(other.Transform(otherToBounds));
        return bounds;
    }

    public static bool Contains(this Bounds bounds, Bounds other) => bounds.Contains(other.min) && bounds.Contains(other.max);
}
