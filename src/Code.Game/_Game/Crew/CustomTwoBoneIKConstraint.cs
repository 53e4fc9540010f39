/*
 * Animation Rigging component for a two-bone IK chain. It pairs the custom data struct with its
 * job and binder.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

/// <summary>
/// A constraint used to orient two bones as though it was aiming to hit a target Transform.
/// </summary>
[DisallowMultipleComponent]
[AddComponentMenu("Animation Rigging/Two Bone Custom IK Constraint")]
[HelpURL("https://docs.unity3d.com/Packages/com.unity.animation.rigging@1.3/manual/constraints/TwoBoneIKConstraint.html")]
public class CustomTwoBoneIKConstraint : RigConstraint<
    TwoBoneCustomIKConstraintJob,
    TwoBoneCustomIKConstraintData,
    CustomTwoBoneIKConstraintJobBinder<TwoBoneCustomIKConstraintData>
>
{
    /// <summary>
    /// Sets identity rather than the all-zero default, because the data's IsValid rejects a default
    /// rotation.
    /// </summary>
    private CustomTwoBoneIKConstraint()
    {
        m_Data.TargetRotation = Quaternion.identity;
    }

    protected override void OnValidate()
    {
        base.OnValidate();
        // Inspector edits are clamped to 0..1. Target rotation and position are reset on every
        // validation, so they can't be set from the inspector.
        m_Data.HintWeight = Mathf.Clamp01(m_Data.HintWeight);
        m_Data.TargetPositionWeight = Mathf.Clamp01(m_Data.TargetPositionWeight);
        m_Data.TargetRotationWeight = Mathf.Clamp01(m_Data.TargetRotationWeight);
        
        m_Data.TargetRotation = Quaternion.identity;
        m_Data.TargetPosition = Vector3.zero;
    }
}
