using UnityEngine;

public static class AxisFlagsExtensions
{
    private static readonly (AxisFlags Flag, Vector3 Direction)[] m_directions =
    {
        (AxisFlags.X, Vector3.left), (AxisFlags.Y, Vector3.up), (AxisFlags.Z, Vector3.back),
        (AxisFlags.AltX, Vector3.right), (AxisFlags.AltY, Vector3.down), (AxisFlags.AltZ, Vector3.forward),
    };

    public static Vector3 ToVector(this AxisFlags flag)
    {
        foreach (var (f, direction) in m_directions)
            if (f == flag) return direction;
        return Vector3.zero;
    }

    // 1 on the axes whose face of the highest coordinate (AltX, AltY, AltZ) is among the flags, 0 on the others.
    public static Vector3 GetPositive(this AxisFlags flags) => new Vector3((flags & AxisFlags.AltX) != 0 ? 1 : 0, (flags & AxisFlags.AltY) != 0 ? 1 : 0, (flags & AxisFlags.AltZ) != 0 ? 1 : 0);

    // 1 on the axes whose face of the lowest coordinate (X, Y, Z) is among the flags, 0 on the others.
    public static Vector3 GetNegative(this AxisFlags flags) => new Vector3((flags & AxisFlags.X) != 0 ? 1 : 0, (flags & AxisFlags.Y) != 0 ? 1 : 0, (flags & AxisFlags.Z) != 0 ? 1 : 0);

    // Each face turned by the rotation to the face it ends up on (rotations by multiples of 90 degrees).
    public static AxisFlags Rotate(this AxisFlags flags, Quaternion rotation)
    {
        AxisFlags result = AxisFlags.Undefined;
        foreach (var (flag, direction) in m_directions)
            if ((flags & flag) != 0) result |= FromDirection(rotation * direction);
        return result;
    }

    // The face whose direction is the closest to the given one.
    public static AxisFlags FromDirection(Vector3 direction)
    {
        AxisFlags best = AxisFlags.Undefined;
        float bestDot = float.MinValue;
        foreach (var (flag, axis) in m_directions)
        {
            float dot = Vector3.Dot(axis, direction);
            if (dot > bestDot)
            {
                bestDot = dot;
                best = flag;
            }
        }
        return best;
    }
}
