using UnityEngine;

/// <summary>
/// A ray to cast: origin, direction and length.
/// </summary>
public struct RaycastData
{
    public Vector3 Origin;
    public Vector3 Direction;
    public float Distance;
}
