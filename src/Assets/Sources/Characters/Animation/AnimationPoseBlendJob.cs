/*
 * Animation job that blends from a captured pose to the incoming animation over BlendDuration
 * seconds. The constructor stores each transform's local position and rotation in persistent
 * native arrays. Bind must then be called with the same transforms in the same order to fill the
 * stream handles before the job runs. Dispose frees all three arrays.
 */
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Animations;

public struct AnimationPoseBlendJob : IAnimationJob, IDisposable
{
    public float BlendDuration;
    public float Time;

    private NativeArray<TransformStreamHandle> m_handles;
    private NativeArray<Vector3> m_positions;
    private NativeArray<Quaternion> m_rotations;

    public AnimationPoseBlendJob(Transform[] transforms, float blendDuration)
    {
        // Persistent allocations outlive frames, so Dispose is required; the handles stay
        // uninitialized until Bind fills them.
        m_handles = new NativeArray<TransformStreamHandle>(transforms.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        m_positions = new NativeArray<Vector3>(transforms.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
        m_rotations = new NativeArray<Quaternion>(transforms.Length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);

        BlendDuration = blendDuration;
        // Time grows in ProcessAnimation; setting it back to 0 restarts the blend.
        Time = 0;

        for (var i = 0; i < transforms.Length; i++)
        {
            var transform = transforms[i];
            m_positions[i] = transform.localPosition;
            m_rotations[i] = transform.localRotation;
        }
    }

    public void Dispose()
    {
        m_handles.Dispose();
        m_positions.Dispose();
        m_rotations.Dispose();
    }

    public void Bind(Animator animator, Transform[] transforms)
    {
        for (var i = 0; i < transforms.Length; i++)
        {
            var transform = transforms[i];
            m_handles[i] = animator.BindStreamTransform(transform);
        }
    }

    public void ProcessRootMotion(AnimationStream stream)
    {
    }

    public void ProcessAnimation(AnimationStream stream)
    {
        Time += stream.deltaTime;
        // With BlendDuration 0.25 and Time 0.1 the blend is 0.4; the clamp holds it at 1 once the
        // duration has passed.
        var blend = Mathf.Clamp01(Time / BlendDuration);

        // The pose is read from input 0 and the mix is written to the output stream.
        var currentStream = stream.GetInputStream(0);
        for (var i = 0; i < m_handles.Length; i++)
        {
            var handle = m_handles[i];

            var position = handle.GetLocalPosition(currentStream);
            var rotation = handle.GetLocalRotation(currentStream);

            // A blend of 0 gives the captured pose and a blend of 1 gives the input pose.
            handle.SetLocalPosition(stream, Vector3.Lerp(m_positions[i], position, blend));
            handle.SetLocalRotation(stream, Quaternion.Slerp(m_rotations[i], rotation, blend));
        }
    }
}
