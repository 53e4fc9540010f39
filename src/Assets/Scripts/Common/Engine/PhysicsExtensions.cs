using UnityEngine;

/// <summary>Collider, raycast-hit and layer helpers of the game's physics code.</summary>
public static class PhysicsExtensions
{
    /// <summary>Local axis of a capsule direction (0, 1, 2 as X, Y, Z).</summary>
    public static Vector3 GetCapsuleDirection(int direction) => direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;

    /// <summary>World end points of the capsule's inner segment (the centres of its two end spheres).</summary>
    public static void GetPoints(this CapsuleCollider capsule, out Vector3 point1, out Vector3 point2)
    {
        Vector3 axis = GetCapsuleDirection(capsule.direction) * Mathf.Max(capsule.height * 0.5f - capsule.radius, 0f);
        point1 = capsule.transform.TransformPoint(capsule.center - axis);
        point2 = capsule.transform.TransformPoint(capsule.center + axis);
    }

    /// <summary>Every collider but a non-convex mesh collider.</summary>
    public static bool IsConvex(this Collider collider) => !(collider is MeshCollider mesh) || mesh.convex;

    public static bool Contains(this LayerMask mask, int layer) => (mask.value & (1 << layer)) != 0;

    public static float DistanceTo(this Collider collider, Vector3 position) => Vector3.Distance(collider.ClosestPoint(position), position);

    public static bool WithinDistance(this Collider collider, Vector3 position, float distance) => (collider.ClosestPoint(position) - position).sqrMagnitude <= distance * distance;

    /// <summary>Whether the point is inside the collider or no further than the tolerance from it.</summary>
    public static bool Contains(this Collider collider, Vector3 position, float tolerance = 0f) => collider.WithinDistance(position, tolerance);

    /// <summary>Raycast against this collider alone, also when it is disabled (precise hit colliders are kept disabled).</summary>
    public static bool RaycastOurs(this Collider collider, Ray ray, out RaycastHit hit)
    {
        bool enabled = collider.enabled;
        collider.enabled = true;
        try
        {
            return collider.Raycast(ray, out hit, float.PositiveInfinity);
        }
        finally
        {
            collider.enabled = enabled;
        }
    }

    /// <summary>Overlap of the collider's shape moved from its place relative to the source placement to the same place relative to the destination.</summary>
    public static int Overlap(this Collider collider, ref Matrix4x4 sourceInvWorld, ref Quaternion sourceInvWorldRot, ref Matrix4x4 destinationWorld,
        ref Quaternion destinationRot, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction, bool scaled)
    {
        Matrix4x4 placement = destinationWorld * sourceInvWorld;
        Matrix4x4 world = placement * collider.transform.localToWorldMatrix;
        Quaternion rotation = destinationRot * sourceInvWorldRot * collider.transform.rotation;
        Vector3 scale = scaled ? world.lossyScale : collider.transform.lossyScale;

        switch (collider)
        {
            case SphereCollider sphere:
                return Physics.OverlapSphereNonAlloc(world.MultiplyPoint3x4(sphere.center), sphere.radius * Mathf.Max(scale.x, scale.y, scale.z), results, layerMask, queryTriggerInteraction);
            case BoxCollider box:
                return Fill(Physics.OverlapBox(world.MultiplyPoint3x4(box.center), Vector3.Scale(box.size * 0.5f, scale), rotation, layerMask, queryTriggerInteraction), results);
            case CapsuleCollider capsule:
                Vector3 axis = GetCapsuleDirection(capsule.direction);
                float axisScale = capsule.direction == 0 ? scale.x : capsule.direction == 2 ? scale.z : scale.y;
                float radius = capsule.radius * (capsule.direction == 0 ? Mathf.Max(scale.y, scale.z) : capsule.direction == 2 ? Mathf.Max(scale.x, scale.y) : Mathf.Max(scale.x, scale.z));
                Vector3 offset = rotation * axis * Mathf.Max(capsule.height * 0.5f * axisScale - radius, 0f);
                Vector3 center = world.MultiplyPoint3x4(capsule.center);
                return Fill(Physics.OverlapCapsule(center - offset, center + offset, radius, layerMask, queryTriggerInteraction), results);
            default:
                Bounds bounds = collider.bounds;
                Vector3 extents = scaled ? Vector3.Scale(bounds.extents, placement.lossyScale) : bounds.extents;
                return Fill(Physics.OverlapBox(placement.MultiplyPoint3x4(bounds.center), extents, destinationRot * sourceInvWorldRot, layerMask, queryTriggerInteraction), results);
        }
    }

    private static int Fill(Collider[] found, Collider[] results)
    {
        int count = Mathf.Min(found.Length, results.Length);
        System.Array.Copy(found, results, count);
        return count;
    }

    /// <summary>Removes the colliders under the root from the first <paramref name="count"/>; returns how many remain.</summary>
    public static int IgnoreRoot(this Collider[] colliders, int count, Transform root)
    {
        int kept = 0;
        for (int i = 0; i < count; i++)
        {
            if (root == null || !colliders[i].transform.IsChildOf(root))
                colliders[kept++] = colliders[i];
        }
        return kept;
    }

    /// <summary>Keeps one collider per root object among the first <paramref name="count"/>; returns how many remain.</summary>
    public static int SingleRoot(this Collider[] colliders, int count)
    {
        int kept = 0;
        for (int i = 0; i < count; i++)
        {
            Transform root = colliders[i].transform.root;
            bool seen = false;
            for (int j = 0; j < kept && !seen; j++)
                seen = colliders[j].transform.root == root;
            if (!seen)
                colliders[kept++] = colliders[i];
        }
        return kept;
    }

    /// <summary>The closest of the first <paramref name="count"/> hits that is not under the ignored root.</summary>
    public static bool TryFilterClosest(this RaycastHit[] hits, int count, Transform ignoreRoot, out RaycastHit closest)
    {
        closest = default;
        bool found = false;
        for (int i = 0; i < count; i++)
        {
            ref RaycastHit hit = ref hits[i];
            if (hit.collider == null || (ignoreRoot != null && hit.transform.IsChildOf(ignoreRoot)))
                continue;
            if (!found || hit.distance < closest.distance)
            {
                closest = hit;
                found = true;
            }
        }
        return found;
    }

    /// <summary>Origin of the ray cast toward the target that made this hit: back from the hit point, away from the target, by the hit distance.</summary>
    public static bool TryReconstructOrigin(this RaycastHit hit, Vector3 target, out Vector3 origin)
    {
        origin = default;
        return TryReconstructOrigin(ref hit, target, ref origin);
    }

    public static bool TryReconstructOrigin(ref RaycastHit hit, Vector3 target, ref Vector3 origin)
    {
        Vector3 contactPoint = default;
        return TryReconstructOrigin(ref hit, target, 0f, ref origin, ref contactPoint);
    }

    /// <summary>Origin of the (sphere) cast toward the target that made this hit, and the cast sphere's centre where it touched.</summary>
    public static bool TryReconstructOrigin(ref RaycastHit hit, Vector3 target, float radius, ref Vector3 origin, ref Vector3 contactPoint)
    {
        if (hit.collider == null)
            return false;

        Vector3 center = hit.point + hit.normal * radius;
        Vector3 toTarget = target - center;
        if (toTarget.sqrMagnitude < 1e-8f)
            return false;

        contactPoint = center;
        origin = center - toTarget.normalized * hit.distance;
        return true;
    }
}
