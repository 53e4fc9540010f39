/*
 * Gizmo helpers that visualise detector results read through a DetectorHandle. One marks the
 * target returned by TryGetVisibleTarget. The other marks the first entry of the target list and
 * draws the sight cast made toward it. Both only issue Gizmos calls, so they belong inside a gizmo
 * callback such as OnDrawGizmos.
 */
using Unity.Mathematics;
using UnityEngine;

public static class DetectorHandleDebugExtensions
{
    /// <summary>
    /// Color is a struct, so a nullable parameter takes the place of a non-constant default. Null
    /// resolves to red.
    /// </summary>
    public static void DrawGizmoBestTarget<T>(this DetectorHandle<T> detector, float sphereRadius = 0.15f, Color? color = null)
        where T : unmanaged, IDetectorEvaluator
    {
        if (detector.TryGetVisibleTarget(out var target, out _, out _))
        {
            Gizmos.color = color ?? Color.red;
            Gizmos.DrawWireSphere(target.TargetPosition, sphereRadius);
        }
    }

    public static void DrawGizmoTargets<T>(this DetectorHandle<T> detector, float sightCastRadius, Transform detectorTransform = null, Vector3 localOffset = default)
        where T : unmanaged, IDetectorEvaluator
    {
        Color color0 = Color.green;
        Color color1 = new Color(0.0f, 1.0f, 0.0f, 0.25f);
        Color color2 = Color.gray;

        if (detector.TryGetTargets(out var targets, out var raycasts) && targets.Length > 0)
        {
            // Select closest target (index 0)
            var target = targets[0];

            Gizmos.color = color0;
            Gizmos.DrawWireSphere(target.TargetPosition, 0.25f);

            // A negative CastIndex means no cast was recorded for this target, so there is no hit
            // to show.
            if (target.CastIndex >= 0)
            {
                var hit = raycasts[target.CastIndex];

                Vector3 origin = default;
                Vector3 contactPoint = default;
                // Rebuilds the cast's start and contact point from the hit, the target position
                // and the cast radius. The line is drawn in color0, since Gizmos.color was last
                // set to it.
                if (PhysicsExtensions.TryReconstructOrigin(ref hit, target.TargetPosition, sightCastRadius, ref origin, ref contactPoint))
                {
                    Gizmos.DrawLine(origin, contactPoint);

                    if (sightCastRadius > 0)
                    {
                        Gizmos.color = color1;
                        Gizmos.DrawWireSphere(contactPoint, sightCastRadius);
                    }
                }
                else if (detectorTransform != null)
                {
                    Gizmos.color = color2;
                    Gizmos.DrawLine(detectorTransform.TransformPoint(localOffset), hit.point);
                }
            }
        }
    }
}
