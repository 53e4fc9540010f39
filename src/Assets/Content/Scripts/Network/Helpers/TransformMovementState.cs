using UnityEngine;

/// <summary>
/// Interpolated transform state sent over the network: position and packed rotation (see QuaternionPack).
/// </summary>
public struct TransformMovementState
{
    public Vector3 Position;
    public uint Rotation;
}
