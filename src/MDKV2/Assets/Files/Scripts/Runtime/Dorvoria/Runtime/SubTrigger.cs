/*
 * Base for lightweight trigger shapes that are tested by batched raycasts instead of physics
 * colliders. Each subclass hands the constructor its static batch function, and LocalMatrix places
 * the unit shape within the object.
 */
using UnityEngine;

/// <summary>
/// Base of sub-triggers for optimized raycasting against multiple triggers.
/// </summary>
public abstract class SubTrigger : MonoBehaviour
{
    public readonly SubTriggerRaycastDelegate RaycastFunc;

    public virtual Matrix4x4 LocalMatrix => Matrix4x4.identity;

    public SubTrigger(SubTriggerRaycastDelegate raycastFunc)
    {
        RaycastFunc = raycastFunc;
    }

    protected Ray InverseTransformRay(Vector3 position, Vector3 direction)
    {
        var localPosition = transform.InverseTransformPoint(position);
        // Transforming a second point and subtracting carries the object's rotation and scale into
        // the direction, which is then renormalized.
        return new Ray(localPosition, (transform.InverseTransformPoint(position + direction) - localPosition).normalized);
    }

    public struct Hit
    {
        public Transform Transform;
        public float Distance;
    }
}
