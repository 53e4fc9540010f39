using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// What <see cref="TargetStorage"/> keeps of a <see cref="Target"/>: its transform, aim point offset and settings.
/// </summary>
public struct TargetData
{
    public Transform Transform;
    public float3 LocalOffset;
    public TargetSettings Settings;
}
