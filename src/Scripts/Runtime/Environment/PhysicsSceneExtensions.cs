using UnityEngine;

/// <summary>
/// Overlap queries that return the colliders found in a buffer of the given capacity (a negative capacity takes the
/// default one); dispose the result after use. Stands in the global namespace, before the engine's class of that name.
/// </summary>
public static class PhysicsSceneExtensions
{
    public const int DefaultCapacity = 256;

    private static Collider[] Buffer(int capacity) => new Collider[capacity < 0 ? DefaultCapacity : capacity];

    public static ArrayResult<Collider> OverlapSphere(Vector3 position, float radius, int capacity, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        var buffer = Buffer(capacity);
        return new ArrayResult<Collider>(buffer, Physics.OverlapSphereNonAlloc(position, radius, buffer, layerMask, queryTriggerInteraction));
    }

    public static ArrayResult<Collider> OverlapSphere(this PhysicsScene scene, Vector3 position, float radius, int capacity, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        var buffer = Buffer(capacity);
        return new ArrayResult<Collider>(buffer, scene.OverlapSphere(position, radius, buffer, layerMask, queryTriggerInteraction));
    }

    public static ArrayResult<Collider> OverlapBox(this PhysicsScene scene, Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, int capacity, QueryTriggerInteraction queryTriggerInteraction)
    {
        var buffer = Buffer(capacity);
        return new ArrayResult<Collider>(buffer, scene.OverlapBox(center, halfExtents, buffer, orientation, layerMask, queryTriggerInteraction));
    }

    public static ArrayResult<Collider> OverlapCapsule(this PhysicsScene scene, Vector3 point0, Vector3 point1, float radius, int capacity, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        var buffer = Buffer(capacity);
        return new ArrayResult<Collider>(buffer, scene.OverlapCapsule(point0, point1, radius, buffer, layerMask, queryTriggerInteraction));
    }
}
