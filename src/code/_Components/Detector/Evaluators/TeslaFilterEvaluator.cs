using System;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using UnityEngine;
using Unity.Mathematics;
using Math = Unity.Mathematics.math;

// NOTE: Important to keep fields sorted by the storage sizes in DESCENDING order, so there is no internal padding,
// because that matters for direct memcpy indexing of this struct as an array
public struct TeslaFilterEvaluator : IDetectorEvaluator
{
    // NOTE: Do not modify localOffset, without calling Update from Trigger
    public float3 LocalOffset;

    public float MinDot;
    public float AgentRadius;
    public float SightCastRadius;
    public float Range;
    public float LeashRange;
    public float Precision;

    // NOTE: Do not modify teamMask without calling Update from Trigger, because we are using separate storage based on TeamMask
    public TeamMask TeamMask;
    TeamMask IDetectorEvaluator.TeamMask => TeamMask;

    public Component CurrentTarget => Internals.UnityEngineUtility.FindObjectByInstanceId(CurrentTargetInstanceId) as Component;
    public int CurrentTargetInstanceId;

    static TeslaFilterEvaluator()
    {
        DetectorStorage<TeslaFilterEvaluator>.MaxCastsPerDetector = 16;
        DetectorStorage<TeslaFilterEvaluator>.UseSphereCasts = true;
    }

    public TeslaFilterEvaluator(float range, float leachRange, float precisionAngle, float coneAngle, float agentRadius, float sightCastRadius, TeamMask teamMask, int currentTarget = 0, Vector3 localOffset = default)
    {
        LocalOffset = localOffset;
        MinDot = Mathf.Cos(Mathf.Deg2Rad * coneAngle);
        AgentRadius = agentRadius;
        SightCastRadius = sightCastRadius;
        Range = range;
        LeashRange = leachRange;

        Precision = 0.0f;
        if (precisionAngle > 0.0f)
        {
            Precision = 1.0f / (precisionAngle * Mathf.Deg2Rad);
        }

        TeamMask = teamMask;
        CurrentTargetInstanceId = currentTarget;
    }

    public bool Evaluate(DetectorTransform detector, TargetTransform target, TargetSettings targetSettings, out float metric, out DetectorCast cast)
    {
        float3 eye = Math.transform(detector.Transform, LocalOffset);
        float3 forward = target.Position - eye;
        float distanceSq = math.lengthsq(forward);

        cast = default;

        float distance = Math.sqrt(distanceSq);
        float3 normForward = forward / distance;

        bool current = LeashRange > 0 && targetSettings.InstanceId == CurrentTargetInstanceId;
        float precisionMul = 1.0f;

        if (Precision > 0)
        {
            float3 eyeFwd = math.forward(detector.Transform.rot);
            float angle = math.acos(math.dot(eyeFwd, normForward));
            precisionMul = 1.0f + angle * Precision;
        }

        metric = current ? float.MinValue : (distance - Range * targetSettings.Priority) * precisionMul;

        float range = current ? LeashRange * LeashRange : Range * Range;

        // Do full out-of-range test cheaply only with squared distance
        if (distanceSq <= range && Math.dot(detector.Forward, normForward) > MinDot)
        {
            cast = new DetectorCast(eye + (normForward * AgentRadius), normForward, distance - AgentRadius, SightCastRadius, Layers.MaskPhysicalObject);
            return true;
        }

        return false;
    }
}
