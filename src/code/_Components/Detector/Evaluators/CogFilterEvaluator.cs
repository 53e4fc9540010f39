using Unity.Mathematics;
using Math = Unity.Mathematics.math;

// NOTE: Important to keep fields sorted by the storage sizes in DESCENDING order, so there is no internal padding,
// because that matters for direct memcpy indexing of this struct as an array
/// <summary>
/// What a cog sees: targets with its tags in its view cone up to its range, or anywhere within its feel distance; the
/// current target first, then the nearest (weighed by priority); each checked by a sight cast from the eyes.
/// </summary>
public struct CogFilterEvaluator : IDetectorEvaluator
{
    public float3 LocalOffset;

    public float Range;
    public float MinDot;
    public float FeelDistance;
    public float SightCastRadius;
    public float AgentRadius;

    // NOTE: Do not modify teamMask without calling Update from Trigger, because we are using separate storage based on TeamMask
    public TeamMask TeamMask;
    TeamMask IDetectorEvaluator.TeamMask => TeamMask;

    public TargetTags TargetTags;
    public int CurrentTargetInstanceId;
    public bool TargetProjectiles;

    static CogFilterEvaluator()
    {
        DetectorStorage<CogFilterEvaluator>.MaxCastsPerDetector = 16;
        DetectorStorage<CogFilterEvaluator>.UseSphereCasts = true;
    }

    public bool Evaluate(DetectorTransform detector, TargetTransform target, TargetSettings targetSettings, out float metric, out DetectorCast cast)
    {
        float3 eye = Math.transform(detector.Transform, LocalOffset);
        float3 forward = target.Position - eye;
        float distance = Math.length(forward);

        cast = default;
        metric = targetSettings.InstanceId == CurrentTargetInstanceId && CurrentTargetInstanceId != 0 ? float.MinValue : distance - Range * targetSettings.Priority;

        if ((!TargetProjectiles && targetSettings.IsProjectile) || (targetSettings.Flags & TargetTags) == 0 || distance <= 0f)
            return false;

        float3 direction = forward / distance;
        if (distance > FeelDistance && (distance > Range || Math.dot(detector.Forward, direction) <= MinDot))
            return false;

        cast = new DetectorCast(eye + direction * AgentRadius, direction, distance - AgentRadius, SightCastRadius, Layers.MaskPhysicalObject);
        return true;
    }
}
