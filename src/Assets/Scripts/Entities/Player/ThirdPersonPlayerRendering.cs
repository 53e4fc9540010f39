using UnityEngine;
using UnityEngine.Animations;

/// <summary>
/// Animation job that applies ik directly to bones. Useful when we directly set the position of the hands every frame, to get rid of any jitter caused by networking, or otherwise.
/// </summary>
public struct ThirdPersonIKJob : IAnimationJob
{
    public TransformSceneHandle LeftHand;
    public TransformSceneHandle RightHand;
    public TransformSceneHandle LeftElbow;
    public TransformSceneHandle RightElbow;

    public float LeftWeight;
    public float RightWeight;

    /// <summary>
    /// Required by IAnimationJob; left empty so this job never alters root motion.
    /// </summary>
    public void ProcessRootMotion(AnimationStream stream)
    {
    }

    public void ProcessAnimation(AnimationStream stream)
    {
        //mandatory step
        stream.SetIK(AvatarIKGoal.LeftHand, LeftHand, LeftWeight, LeftWeight);
        stream.SetIK(AvatarIKGoal.RightHand, RightHand, RightWeight, RightWeight);
        
        //optional step - needs tuning to avoid elbows or knees flipping
        stream.SetIK(AvatarIKHint.LeftElbow, LeftElbow, LeftWeight);
        stream.SetIK(AvatarIKHint.RightElbow, RightElbow, RightWeight);

        //solve IK bones
        stream.AsHuman().SolveIK();
    }
}
