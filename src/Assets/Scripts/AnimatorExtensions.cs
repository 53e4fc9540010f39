using UnityEngine;
using UnityEngine.Animations;

/// <summary> Animator helpers: clips, IK from transforms, parameters by type, controller switch, bones, humanoid hierarchy. </summary>
public static class AnimatorExtensions
{
    public static AnimationClip GetClip(this Animator animator, int index = 0)
    {
        var clips = animator != null && animator.runtimeAnimatorController != null ? animator.runtimeAnimatorController.animationClips : null;
        return clips != null && index < clips.Length ? clips[index] : null;
    }

    /// <summary> The controller that override controllers override, in the end. </summary>
    public static RuntimeAnimatorController GetBaseController(this RuntimeAnimatorController controller)
    {
        while (controller is AnimatorOverrideController overrideController)
            controller = overrideController.runtimeAnimatorController;
        return controller;
    }

    /// <summary> IK goal on the target transform; no target turns the goal off. </summary>
    public static void SetIK(this Animator animator, AvatarIKGoal goal, Transform target, float positionWeight = 1f, float rotationWeight = 1f)
    {
        if (target == null)
            positionWeight = rotationWeight = 0f;
        else
        {
            animator.SetIKPosition(goal, target.position);
            animator.SetIKRotation(goal, target.rotation);
        }
        animator.SetIKPositionWeight(goal, positionWeight);
        animator.SetIKRotationWeight(goal, rotationWeight);
    }

    public static void SetIK(this Animator animator, AvatarIKHint hint, Transform target, float weight = 1f)
    {
        if (target == null)
            weight = 0f;
        else
            animator.SetIKHintPosition(hint, target.position);
        animator.SetIKHintPositionWeight(hint, weight);
    }

    /// <summary> Looks at the target; weights are body, head, eyes and clamp. </summary>
    public static void SetLookAtIK(this Animator animator, Transform target, float weight, Vector4 weights)
    {
        if (target == null)
        {
            animator.SetLookAtWeight(0f);
            return;
        }
        animator.SetLookAtPosition(target.position);
        animator.SetLookAtWeight(weight, weights.x, weights.y, weights.z, weights.w);
    }

    public static void SetIK(this AnimationStream stream, AvatarIKGoal goal, TransformSceneHandle target, float positionWeight, float rotationWeight)
    {
        var human = stream.AsHuman();
        if (!target.IsValid(stream))
            positionWeight = rotationWeight = 0f;
        else
        {
            human.SetGoalPosition(goal, target.GetPosition(stream));
            human.SetGoalRotation(goal, target.GetRotation(stream));
        }
        human.SetGoalWeightPosition(goal, positionWeight);
        human.SetGoalWeightRotation(goal, rotationWeight);
    }

    public static void SetIK(this AnimationStream stream, AvatarIKHint hint, TransformSceneHandle target, float weight)
    {
        var human = stream.AsHuman();
        if (!target.IsValid(stream))
            weight = 0f;
        else
            human.SetHintPosition(hint, target.GetPosition(stream));
        human.SetHintWeightPosition(hint, weight);
    }

    /// <summary> Parameter value as a float: ints as their value, bools and triggers as 0 or 1. </summary>
    public static float GetParameterValue(this Animator animator, int hash, AnimatorControllerParameterType type)
    {
        switch (type)
        {
            case AnimatorControllerParameterType.Float: return animator.GetFloat(hash);
            case AnimatorControllerParameterType.Int: return animator.GetInteger(hash);
            default: return animator.GetBool(hash) ? 1f : 0f;
        }
    }

    public static void SetParameterValue(this Animator animator, int hash, AnimatorControllerParameterType type, float value)
    {
        switch (type)
        {
            case AnimatorControllerParameterType.Float: animator.SetFloat(hash, value); break;
            case AnimatorControllerParameterType.Int: animator.SetInteger(hash, Mathf.RoundToInt(value)); break;
            case AnimatorControllerParameterType.Bool: animator.SetBool(hash, value != 0f); break;
            default:
                if (value != 0f) animator.SetTrigger(hash);
                else animator.ResetTrigger(hash);
                break;
        }
    }

    /// <summary> Puts the controller on the animator; true when it was changed (or refreshed anyway) and the animator rebound. </summary>
    public static bool SwitchController(this Animator animator, RuntimeAnimatorController controller, bool forceRefresh = false)
    {
        if (animator.runtimeAnimatorController == controller && !forceRefresh)
            return false;
        animator.runtimeAnimatorController = controller;
        animator.Rebind();
        return true;
    }

    public static bool TryGetBoneTransform(this Animator animator, HumanBodyBones bone, out Transform transform)
    {
        transform = animator.avatar != null && animator.avatar.isHuman ? animator.GetBoneTransform(bone) : null;
        return transform != null;
    }

    /// <summary> Whether the base layer is in the state. </summary>
    public static bool HasState(this Animator animator, int stateHash) => animator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateHash;

    /// <summary> Whether the skeleton root is the avatar's hips and holds every bone of the avatar. </summary>
    public static bool ValidateHumanoidHierarchy(this Avatar avatar, GameObject skeleton)
    {
        var bones = avatar.humanDescription.human;
        if (bones == null || skeleton.name != GetBoneName(bones, "Hips"))
            return false;
        foreach (var bone in bones)
            if (FindInHierarchy(skeleton.transform, bone.boneName) == null)
                return false;
        return true;
    }

    /// <summary> Finds under the roots the transform of the avatar's hips whose hierarchy matches the avatar. </summary>
    public static bool TryFindHipsHierarchy(this Avatar avatar, Transform[] roots, out Transform hips)
    {
        var hipsName = GetBoneName(avatar.humanDescription.human, "Hips");
        foreach (var root in roots)
        {
            hips = hipsName != null && root != null ? FindInHierarchy(root, hipsName) : null;
            if (hips != null && avatar.ValidateHumanoidHierarchy(hips.gameObject))
                return true;
        }
        hips = null;
        return false;
    }

    private static string GetBoneName(HumanBone[] bones, string humanName)
    {
        if (bones != null)
            foreach (var bone in bones)
                if (bone.humanName == humanName)
                    return bone.boneName;
        return null;
    }

    /// <summary> The transform of the name in the hierarchy under (and with) the transform, depth first. </summary>
    internal static Transform FindInHierarchy(Transform transform, string name)
    {
        if (transform.name == name)
            return transform;
        for (int i = 0; i < transform.childCount; i++)
        {
            var found = FindInHierarchy(transform.GetChild(i), name);
            if (found != null)
                return found;
        }
        return null;
    }
}
