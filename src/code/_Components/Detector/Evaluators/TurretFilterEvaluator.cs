using Unity.Jobs;
using UnityEngine;
using Unity.Mathematics;
using Math = Unity.Mathematics.math;

// NOTE: Important to keep fields sorted by the storage sizes in DESCENDING order, so there is no internal padding,
// because that matters for direct memcpy indexing of this struct as an array
public struct TurretFilterEvaluator : IDetectorEvaluator
{
    public RigidTransform LocalPivot;

    public float MuzzleHeight;
    public float PivotToMuzzleDistance;

    public float MinPitch;
    public float MaxPitch;

    public float MinRange;
    public float MaxRange;

    // NOTE: Do not modify teamMask without calling Update from Trigger, because we are using separate storage based on TeamMask
    public TeamMask TeamMask;
    TeamMask IDetectorEvaluator.TeamMask => TeamMask;

    public bool TargetProjectiles;

    static TurretFilterEvaluator()
    {
        DetectorStorage<TurretFilterEvaluator>.MaxCastsPerDetector = 128;
    }

    public bool Evaluate(DetectorTransform detector, TargetTransform target, TargetSettings targetSettings, out float metric, out DetectorCast cast)
    {
        RigidTransform localPivot = Math.mul(detector.Transform, LocalPivot);
        float distanceSq = Math.distancesq(localPivot.pos, target.Position);
        float distance = Math.sqrt(distanceSq);

        cast = default;


        // Assume metric is straight distance
        metric = distance - MaxRange * targetSettings.Priority;

        // Ignore projectiles
        if (!TargetProjectiles && targetSettings.IsProjectile)
        {
            return false;
        }

        if (
            distanceSq < MinRange * MinRange ||
            distanceSq > MaxRange * MaxRange)
        {
            return false;
        }

        float2 pitchYaw = TurretHelper.CalculateRotation(localPivot, target.Position, MuzzleHeight);

        if (pitchYaw.y < MinPitch || pitchYaw.y > MaxPitch)
        {
            return false;
        }

        // Construct turret muzzle world space pose
        quaternion pitchYawEulerRots = quaternion.EulerXYZ(Math.radians(-pitchYaw.y), Math.radians(pitchYaw.x), 0);
        pitchYawEulerRots = Math.mul(localPivot.rot, pitchYawEulerRots);

        float3 turretMuzzleUpVector = Math.mul(pitchYawEulerRots, Math.up()) * MuzzleHeight;
        float3 turretMuzzleForwardVector = Math.mul(pitchYawEulerRots, Math.forward()) * PivotToMuzzleDistance;
        float3 turretMuzzlePosition = localPivot.pos + turretMuzzleUpVector + turretMuzzleForwardVector;

        float3 raycastVector = target.Position - turretMuzzlePosition;
        float raycastDistance = Math.length(raycastVector);
        raycastVector /= raycastDistance;

        // When raycasting, take into account target radius
        float totalRaycastDistance = raycastDistance + targetSettings.Radius;

        cast = new DetectorCast(turretMuzzlePosition, raycastVector, totalRaycastDistance, 0.0f, Layers.MaskPhysicalObject);

        return true;
    }
}
