/*
 * Burst-compiled animation job and its binder for the custom two-bone IK. The binder turns the
 * data's transforms into stream handles and its property names into animated property bindings.
 * Each frame, ProcessAnimation either solves the chain toward the target or passes the bones
 * through unchanged. When solving, it scales every weight by the job weight.
 */
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;
using Debug = System.Diagnostics.Debug;

[BurstCompile]
public struct TwoBoneCustomIKConstraintJob : IWeightedAnimationJob
{
    public ReadWriteTransformHandle Root;
    public ReadWriteTransformHandle Mid;
    public ReadWriteTransformHandle Tip;

    /// <summary>
    /// Left unbound when the data has no hint transform.
    /// </summary>
    public ReadOnlyTransformHandle Hint;

    public Vector3Property TargetPosition;
    public QuaternionProperty TargetRotation;
    /// <summary>
    /// The binder always sets this to identity.
    /// </summary>
    public AffineTransform TargetOffset;

    public FloatProperty TargetPositionWeight;
    public FloatProperty TargetRotationWeight;
    public FloatProperty HintWeight;


    /// <summary>
    /// Overall constraint weight, required by the weighted job interface.
    /// </summary>
    public FloatProperty jobWeight { get; set; }

    /// <summary>
    /// This job does no root-motion work.
    /// </summary>
    public void ProcessRootMotion(AnimationStream stream)
    {
    }

    public void ProcessAnimation(AnimationStream stream)
    {
        float w = jobWeight.Get(stream);
        if (w > 0f)
        {
            // Each weight is scaled by the job weight. For example, a position weight of 0.5 at
            // job weight 0.8 solves with 0.4.
            AnimationRuntimeUtilsExtension.SolveTwoBoneIK(
                stream,
                Root,
                Mid,
                Tip,
                Hint,
                TargetPosition.Get(stream),
                TargetRotation.Get(stream),
                TargetPositionWeight.Get(stream) * w,
                TargetRotationWeight.Get(stream) * w,
                HintWeight.Get(stream) * w,
                TargetOffset);
        }
        else
        {
            // At zero job weight, the bones keep the incoming animation.
            AnimationRuntimeUtils.PassThrough(stream, Root);
            AnimationRuntimeUtils.PassThrough(stream, Mid);
            AnimationRuntimeUtils.PassThrough(stream, Tip);
        }
    }
}

public class CustomTwoBoneIKConstraintJobBinder<
    T> : AnimationJobBinder<TwoBoneCustomIKConstraintJob, T> where T : struct, IAnimationJobData, ICustomTwoBoneIKConstraintData
{
    public override TwoBoneCustomIKConstraintJob Create(Animator animator, ref T data, Component component)
    {
        var job = new TwoBoneCustomIKConstraintJob();

        job.Root = ReadWriteTransformHandle.Bind(animator, data.Root);
        job.Mid = ReadWriteTransformHandle.Bind(animator, data.Mid);
        job.Tip = ReadWriteTransformHandle.Bind(animator, data.Tip);

        // The hint is optional; without it the handle stays at its default.
        if (data.Hint != null)
            job.Hint = ReadOnlyTransformHandle.Bind(animator, data.Hint);

        job.TargetOffset = AffineTransform.identity;

        job.TargetPositionWeight = FloatProperty.Bind(animator, component, data.TargetPositionWeightFloatProperty);
        job.TargetRotationWeight = FloatProperty.Bind(animator, component, data.TargetRotationWeightFloatProperty);
        job.HintWeight = FloatProperty.Bind(animator, component, data.HintWeightFloatProperty);
        job.TargetPosition = Vector3Property.Bind(animator, component, data.TargetPositionVector3Property);
        job.TargetRotation = QuaternionProperty.Bind(animator, component, data.TargetRotationQuaternionProperty);

        return job;
    }

    public override void Destroy(TwoBoneCustomIKConstraintJob job)
    {
    }
}
