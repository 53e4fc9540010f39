using Unity.Mathematics;

/// <summary>
/// A ray in the local space of one sub trigger shape and the distance of its nearest hit (float.MaxValue: none).
/// </summary>
public struct SubTriggerRaycast
{
    public float3 Origin;
    public float Unused;
    public float3 Direction;
    public float HitDistance;
    public int TransformFromInterfaceId;

    // Another version's form of the same ray: already in the shape's space, its hit laid over HitDistance.
    public (float3 Origin, float3 Direction) Ray => (Origin, Direction);
    public float4x4 Matrix => UnityEngine.Matrix4x4.identity;
    public unsafe HitInfo* Hit { get { fixed (float* distance = &HitDistance) return (HitInfo*)distance; } }

    public struct HitInfo
    {
        public float Distance;
        public int TransformFromInterfaceId;
    }
}

/// <summary>
/// Raycasts a batch of rays against one kind of sub trigger shape (burst function pointer).
/// </summary>
public unsafe delegate void SubTriggerRaycastDelegate(SubTriggerRaycast* raycasts, int count);
