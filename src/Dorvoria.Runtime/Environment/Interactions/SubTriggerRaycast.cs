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
}

/// <summary>
/// Raycasts a batch of rays against one kind of sub trigger shape (burst function pointer).
/// </summary>
public unsafe delegate void SubTriggerRaycastDelegate(SubTriggerRaycast* raycasts, int count);
