/*
 * Extension methods that read a detector handle's target list and raycast results and decide which
 * targets are visible. Each target pair carries a CastIndex into the raycast array: -1 means no
 * cast was made, and other negative values are rejected. Visibility is decided by IsTargetVisible,
 * which TryGetVisibleTarget and the debug listing share, so the same rules hold for every query.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

public static class DetectorHandleExtensions
{
    /// <summary>
    /// Maps each target to text of the form "metric, status, hitPath". When TryGetTargets fails,
    /// the result is an empty enumerable rather than null.
    /// </summary>
    public static DictionaryEnumerable<Target, string> GetDebugTargets<TEvaluator>(this DetectorHandle<TEvaluator> handle)
        where TEvaluator : unmanaged, IDetectorEvaluator
    {
        if (handle.TryGetTargets(out var targets, out var raycasts))
        {
            return new DictionaryEnumerable<Target, string>(targets.Select(s => GetTargetInfo(s, raycasts)));
        }

        return new DictionaryEnumerable<Target, string>(Enumerable.Empty<KeyValuePair<Target, string>>());
    }

    private static KeyValuePair<Target, string> GetTargetInfo(DetectorJobs.TargetPair info, NativeArray<RaycastHit> raycasts)
    {
        // The key is null when the stored object is not a Target.
        var target = info.Target as Target;

        string hitInfo = "-";
        string status = "-no-cast-";

        // A negative CastIndex keeps the "-" and "-no-cast-" placeholders, because there is no
        // raycast to read.
        if (info.CastIndex >= 0)
        {
            var hit = raycasts[info.CastIndex];

            var collider = hit.collider;
            hitInfo = collider != null ? collider.transform.GetPath() : "-no-hit-";

            Vector3 origin = default;
            // The detector position is not passed in here, so the cast origin is rebuilt from the
            // hit and the target position. When that fails, the status is "-error-".
            if (PhysicsExtensions.TryReconstructOrigin(ref hit, info.TargetPosition, ref origin))
            {
                status = IsTargetVisible(info, origin, target, hit) ? "visible" : "obstructed";
            }
            else
            {
                status = "-error-";
            }
        }

        return new KeyValuePair<Target, string>(target, $"{info.Metric}, {status}, {hitInfo}");
    }

    /// <summary>
    /// Gets enumerator for all targets
    /// </summary>
    public static DetectorTargetEnumerator GetTargets<TEvaluator>(this DetectorHandle<TEvaluator> handle)
        where TEvaluator : unmanaged, IDetectorEvaluator
    {
        if (handle.TryGetTargets(out var detectorPosition, out var targets, out var raycasts))
        {
            return new DetectorTargetEnumerator(detectorPosition, targets, raycasts);
        }

        // A default enumerator is returned when the handle has no targets.
        return default;
    }

    /// <summary>
    /// Gets first visible target or false
    /// </summary>
    public static bool TryGetVisibleTarget<TEvaluator>(this DetectorHandle<TEvaluator> handle, out DetectorJobs.TargetPair target, out Component targetComponent, out RaycastHit hit)
        where TEvaluator : unmanaged, IDetectorEvaluator
    {
        if (handle.TryGetTargets(out var detectorPosition, out var targets, out var raycasts))
        {
            foreach (var item in targets)
            {
                // CastIndex -1 means the target needs no line-of-sight test and is accepted. Other
                // negative values, such as -2, are skipped.
                if (item.CastIndex < 0 && item.CastIndex != -1)
                {
                    continue;
                }

                // Unity's null check also catches components that have since been destroyed.
                var targetComponent0 = item.Target as Component;

                // Validate if target component is still alive
                if (targetComponent0 == null)
                {
                    continue;
                }

                if (item.CastIndex >= 0)
                {
                    var raycast = raycasts[item.CastIndex];

                    // Validate if target is visible
                    if (!IsTargetVisible(detectorPosition, item.TargetPosition, targetComponent0, raycast))
                    {
                        continue;
                    }

                    targetComponent = targetComponent0;
                    target = item;
                    hit = raycast;
                }
                else
                {
                    targetComponent = targetComponent0;
                    target = item;
                    // No cast was made, so the hit is default.
                    hit = default;
                }

                // The first accepted target in the handle's order wins; later targets are not
                // examined.
                return true;
            }
        }

        targetComponent = null;
        target = default;
        hit = default;
        return false;
    }

    /// <summary>
    /// Gets first visible target with type TTarget or false
    /// </summary>
    public static bool TryGetVisibleTarget<TEvaluator, TTarget>(this DetectorHandle<TEvaluator> handle, out TTarget target, out RaycastHit hit)
        where TEvaluator : unmanaged, IDetectorEvaluator
        where TTarget : Component
    {
        if (handle.TryGetTargets(out var detectorPosition, out var targets, out var raycasts))
        {
            foreach (var item in targets)
            {
                // Targets of other types are skipped. When there is no cast, a default hit is
                // passed on.
                if (item.Target is TTarget targetT)
                {
                    var raycast = item.CastIndex >= 0 ? raycasts[item.CastIndex] : default;
                    if (item.IsTargetVisible(detectorPosition, targetT, raycast))
                    {
                        target = targetT;
                        hit = raycast;
                        return true;
                    }
                }
            }
        }

        target = null;
        hit = default;
        return false;
    }

    /// <summary>
    /// Rejects negative indices other than -1 and dead components. It runs the ray test only when a
    /// cast exists, so CastIndex -1 counts as visible.
    /// </summary>
    public static bool IsTargetVisible(this DetectorJobs.TargetPair item, float3 detectorPosition, Component targetComponent, in RaycastHit raycast)
    {
        if (item.CastIndex < 0 && item.CastIndex != -1)
        {
            return false;
        }

        if (targetComponent == null)
        {
            return false;
        }

        // Validate if target is visible
        if (item.CastIndex >= 0 && !IsTargetVisible(detectorPosition, item.TargetPosition, targetComponent, raycast))
        {
            return false;
        }

        return true;
    }

    public static bool IsTargetVisible(float3 detectorPosition, float3 targetPosition, Component targetComponent, RaycastHit raycast)
    {
        // Ignored already
        if (raycast.colliderInstanceID == 0)
        {
            return true;
        }

        // If hit past the position, assume visible
        if (raycast.distance * raycast.distance > Vector3.SqrMagnitude(detectorPosition - targetPosition))
        {
            return true;
        }

        var hitCollider = raycast.collider;

        // If hit did hit something not from same GameObject, it is not visible
        if (hitCollider == null)
        {
            // A hit whose collider can no longer be resolved counts as obstructed.
            return false;
        }

        // Unity's IsChildOf also returns true for the target's own transform, so hitting any
        // collider in the target's hierarchy counts as seeing it.
        return hitCollider.transform.IsChildOf(targetComponent.transform);
    }
}
