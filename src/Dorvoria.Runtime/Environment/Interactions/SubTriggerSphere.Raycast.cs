using Unity.Mathematics;

public partial class SubTriggerSphere
{
    /// <summary>Rays against the unit sphere of the shape's space (the matrix scales it to the radius).</summary>
    private static unsafe void RaycastBatchManaged(SubTriggerRaycast* raycasts, int count)
    {
        for (int i = 0; i < count; i++)
        {
            SubTriggerRaycast* raycast = raycasts + i;
            float b = math.dot(raycast->Origin, raycast->Direction);
            float discriminant = b * b - (math.dot(raycast->Origin, raycast->Origin) - 1f);
            if (discriminant < 0f)
                continue;
            float root = math.sqrt(discriminant);
            float t = -b - root >= 0f ? -b - root : -b + root;
            if (t >= 0f && t < raycast->HitDistance)
                raycast->HitDistance = t;
        }
    }
}
