/*
 * Places a tool in the user's hands for the third-person rig by hooking the user's AnimatorMove
 * and AnimatorIK events while enabled. On move it positions and rotates the tool from a hip attach
 * point, blended toward an aim attach point by the aiming amount and toward a pointing pose by
 * m_pointInterpolator. On IK it drives the hand and elbow goals from the target transforms.
 * LateUpdate advances the pointing blend and LookAt weights and may run the animator a second
 * time. FixedUpdate feeds the per-axis rotation difference found during placement into a spring
 * whose accumulated output shifts the next placement.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Serialization;

/// <summary>
/// Sets up weapon for third person view when tool is selected.
/// </summary>
[DefaultExecutionOrder(500)]
public class ToolThirdPersonPlacement : MonoBehaviour
{
    /// <summary> Global IK weight for LookAt IK when pointing weapon </summary>
    [SerializeField]
    [Tooltip("Global IK weight for LookAt IK when pointing weapon")]
    private float m_lookAtWeight = 1.0f;

    /// <summary> Body weight for LookAt IK when pointing weapon </summary>
    [SerializeField]
    [Tooltip("Body weight for LookAt IK when pointing weapon")]
    private float m_lookAtBodyWeight = 0.2f;

    /// <summary> Duration of transition between weapon holding and pointing </summary>
    [SerializeField]
    [Tooltip("Duration of transition between weapon holding and pointing")]
    private float m_pointTransitionDuration = 0.25f;

    /// <summary> Maximum angle difference between weapon pointing and animation </summary>
    [SerializeField]
    [Tooltip("Maximum angle difference between weapon pointing and animation")]
    private Vector3 m_pointSpringMaxDifference = new(25, 10, 5);

    [SerializeField]
    private ToolSpringData m_pointSpring = ToolSpringData.DefaultRotational;

    [NotNull]
    [SerializeField]
    private Tool m_tool;

    /// <summary> Target for left hand IK </summary>
    [SerializeField]
    [Tooltip("Target for left hand IK")]
    private Transform m_leftHandTarget;

    /// <summary> Target for right hand IK </summary>
    [SerializeField]
    [Tooltip("Target for right hand IK")]
    private Transform m_rightHandTarget;

    /// <summary> Hint for left elbow IK </summary>
    [SerializeField]
    [Tooltip("Hint for left elbow IK")]
    private Transform m_leftElbowHint;

    /// <summary> Hint for right elbow IK </summary>
    [SerializeField]
    [Tooltip("Hint for right elbow IK")]
    private Transform m_rightElbowHint;
    
    /// <summary> Optional aiming component </summary>
    [SerializeField]
    [Tooltip("Optional aiming component")]
    private WeaponAiming m_aiming;

    [SerializeField]
    private ToolAnimationIK m_ikAnimation;

    [SerializeField]
    private ToolAttachData m_attachHip = ToolAttachData.Default;

    [SerializeField]
    private ToolAttachData m_attachAim = ToolAttachData.Default;

    /// <summary> Distance for two pass IK, needed only when MotionEffects or springs are used </summary>
    [SerializeField]
    [Tooltip("Distance for two pass IK, needed only when MotionEffects or springs are used")]
    private float m_twoPassIkDistance;

    /// <summary> Applies aiming on top animation, when zero weapon rotation from animation is ignored </summary>
    [SerializeField]
    [Range(0, 1)]
    [Tooltip("Applies aiming on top animation, when zero weapon rotation from animation is ignored")]
    private float m_additiveRotation;

    /// <summary>
    /// Pointing blend from 0 to 1: at 0 the tool keeps the animated attach orientation, and at 1 it
    /// turns to the user's facing plus the look pitch offset and takes the full placement
    /// translation.
    /// </summary>
    private float m_pointInterpolator = 1f;

    /// <summary>
    /// Created once in Awake, so the same delegate instances are added and removed without a new
    /// allocation on each enable.
    /// </summary>
    private Action<Animator> m_onAnimatorMove;
    private Action<Animator, int> m_onAnimatorIK;

    /// <summary>
    /// Accumulated spring output in degrees per axis, added to the reference angles in
    /// OnUserAnimatorMove.
    /// </summary>
    private Vector3 m_rotationCompensation;
    /// <summary>
    /// Clamped per-axis angle difference from OnUserAnimatorMove, used as the spring impulse on
    /// each fixed step.
    /// </summary>
    private Vector3 m_rotationDelta;

    public Transform LeftHandIK => m_leftHandTarget;
    public Transform RightHandIK => m_rightHandTarget;
    public Transform LeftElbowIK => m_leftElbowHint;
    public Transform RightElbowIK => m_rightElbowHint;
    
    public float AimInterpolator => m_aiming.AimInterpolator;
    public bool IsAiming => m_aiming.IsAiming;

    private void Reset()
    {
        m_tool = GetComponentInParent<Tool>();
    }

    private void Awake()
    {
        m_onAnimatorMove = OnUserAnimatorMove;
        m_onAnimatorIK = OnUserAnimatorIK;
    }

    private void OnEnable()
    {
        transform.localScale = Vector3.one;

        m_tool.User.AnimatorMove += m_onAnimatorMove;
        m_tool.User.AnimatorIK += m_onAnimatorIK;
    }

    private void OnDisable()
    {
        m_tool.User.AnimatorMove -= m_onAnimatorMove;
        m_tool.User.AnimatorIK -= m_onAnimatorIK;
    }

    private void FixedUpdate()
    {
        // With zero impulse scaling the spring is bypassed and any accumulated compensation is
        // discarded.
        if (m_pointSpring.ImpulseScaling != 0)
        {
            m_pointSpring.Impulse += m_rotationDelta;
            m_pointSpring.Update(Time.fixedDeltaTime);

            m_rotationCompensation += m_pointSpring.Output;
        }
        else
        {
            m_rotationCompensation = default;
        }
    }

    private void LateUpdate()
    {
        bool hasFireInput = HasFireInput(m_tool) && (!m_tool.TryCast<Weapon>(out var weapon) || !weapon.IsReloading);

        // Moves at 1/m_pointTransitionDuration per second; with the default 0.25 s the blend goes
        // from 0 to 1 in a quarter second, about 0.067 per frame at 60 fps. A reloading weapon
        // counts as no fire input, so the tool drops back to its held pose.
        m_pointInterpolator = Mathf.MoveTowards(m_pointInterpolator, hasFireInput ? 1 : 0, (1f / m_pointTransitionDuration) * Time.deltaTime);

        if (m_tool.User.LookAt != null)
        {
            // A negative weight leaves the LookAt weight unchanged.
            if (m_lookAtWeight >= 0)
                m_tool.User.LookAt.Weight = m_lookAtWeight;

            m_tool.User.LookAt.BodyWeight = Mathf.Lerp(0, m_lookAtBodyWeight, m_pointInterpolator);
        }

        // Within m_twoPassIkDistance of the active camera, the animator is updated again with zero
        // delta time and the rig slot transforms are re-evaluated; a zero distance turns this off.
        if (m_twoPassIkDistance > 0 &&
            m_tool.User.Animator.isActiveAndEnabled &&
            (CameraPriority.GetActiveCamera().transform.position - m_tool.User.transform.position).sqrMagnitude < (m_twoPassIkDistance * m_twoPassIkDistance))
        {
            m_tool.User.Animator.Update(0);
            m_tool.User.ThirdPersonRig.EvaluateCharacterSlotTransforms();
        }
        else if (!Application.isPlaying)
        {
            OnUserAnimatorMove(m_tool.User.Animator);
        }
    }

    private static bool HasFireInput(Tool tool)
    {
        // Uses CanFire of the tool's input rather than a pressed button, so a tool without input
        // never points.
        return tool.Input != null && tool.Input.CanFire;
    }

    private void OnUserAnimatorMove(Animator animator)
    {
        if (!m_tool.User.ThirdPersonRig.isActiveAndEnabled)
            return;

        float aim = m_aiming != null ? m_aiming.AimInterpolator : 0;
        float lookAngle = m_tool.User.LookAngle;
        m_attachHip.CalculatePlacement(lookAngle, out var localTranslationHip, out float rotationOffsetHip);

        // Falls back to the tool's parent transform when the hip bone cannot be resolved.
        QTransform hipAttach = TryGetHipAttach(out var attach) ? attach : m_tool.transform.parent;
        // The look-angle translation is scaled by the pointing blend, so at 0 the tool sits
        // exactly on the attach point.
        Vector3 position = hipAttach.Position + Vector3.Lerp(Vector3.zero, m_tool.User.transform.TransformVector(localTranslationHip), m_pointInterpolator);
        Quaternion orientation = hipAttach.Orientation;

        // Aim placement blends in only when aiming is above zero and the aim bone resolves; an aim
        // of 0.5 gives the midpoint of the hip and aim positions and angle offsets, and half the
        // rotation between them.
        if (aim > 0 && TryGetAimAttach(out var attachAim))
        {
            m_attachAim.CalculatePlacement(lookAngle, out var localTranslationAim, out float rotationOffsetAim);

            Vector3 positionAim = attachAim.Position + Vector3.Lerp(Vector3.zero, m_tool.User.transform.TransformVector(localTranslationAim), m_pointInterpolator);
            Quaternion orientationAim = attachAim.Orientation;

            rotationOffsetHip = Mathf.Lerp(rotationOffsetHip, rotationOffsetAim, aim);
            position = Vector3.Lerp(position, positionAim, aim);
            orientation = Quaternion.Slerp(orientation, orientationAim, aim);
        }

        // Target pointing orientation: the user's root rotation pitched by the look angle offset
        // around its local right axis.
        Quaternion identity = m_tool.User.transform.rotation * Quaternion.AngleAxis(rotationOffsetHip, Vector3.right);
        Quaternion rotation = Quaternion.Slerp(orientation, identity, m_pointInterpolator);

        if (m_additiveRotation > 0)
        {
            // The reference keeps the animated orientation and adds only the pitch offset, scaled
            // by the pointing blend.
            var orientationReference = orientation * Quaternion.Slerp(Quaternion.identity, Quaternion.AngleAxis(rotationOffsetHip, Vector3.right), m_pointInterpolator);

            // Both orientations are expressed relative to the tool's parent so that the result can
            // be written back through localEulerAngles.
            Vector3 euler = QTransform.CalculateLocalTransform(rotation, m_tool.transform.parent.rotation).eulerAngles;
            Vector3 eulerReference = QTransform.CalculateLocalTransform(orientationReference, m_tool.transform.parent.rotation).eulerAngles + m_rotationCompensation;

            // Signed per-axis differences wrapped to -180..180 and clamped to
            // m_pointSpringMaxDifference. Example: euler.x 10 and reference.x 40 give 30, which is
            // clamped to 25; with m_additiveRotation at 0.5 the local x angle becomes 10 - 12.5 =
            // -2.5.
            m_rotationDelta.x = Mathf.DeltaAngle(euler.x, eulerReference.x);
            m_rotationDelta.y = Mathf.DeltaAngle(euler.y, eulerReference.y);
            m_rotationDelta.z = Mathf.DeltaAngle(euler.z, eulerReference.z);
            m_rotationDelta = m_rotationDelta.Clamp(-m_pointSpringMaxDifference, m_pointSpringMaxDifference);

            m_tool.transform.position = position;
            m_tool.transform.localEulerAngles = euler - m_rotationDelta * m_additiveRotation;
        }
        else
        {
            // Without additive rotation the computed pose is applied as it is, and m_rotationDelta
            // keeps its last value.
            m_tool.transform.SetPositionAndRotation(position, rotation);
        }
    }

    private void OnUserAnimatorIK(Animator animator, int layerIndex)
    {
        float leftHandIKWeight = m_tool.User.ThirdPersonRig.LeftHandIKWeight;
        float rightHandIKWeight = m_tool.User.ThirdPersonRig.RightHandIKWeight;

        // Optional animation factors scale the rig's hand weights. Each hand's position, its
        // rotation and its elbow hint share one weight.
        if (m_ikAnimation != null)
        {
            leftHandIKWeight *= m_ikAnimation.LeftHandIK;
            rightHandIKWeight *= m_ikAnimation.RightHandIK;
        }

        animator.SetIK(AvatarIKGoal.LeftHand, m_leftHandTarget, leftHandIKWeight, leftHandIKWeight);
        animator.SetIK(AvatarIKGoal.RightHand, m_rightHandTarget, rightHandIKWeight, rightHandIKWeight);
        animator.SetIK(AvatarIKHint.LeftElbow, m_leftElbowHint, leftHandIKWeight);
        animator.SetIK(AvatarIKHint.RightElbow, m_rightElbowHint, rightHandIKWeight);
    }

    public bool TryGetHipAttach(out QTransform result)
    {
        return TryGetAttach(m_tool.User.ThirdPersonRig.HipToolBone, m_tool.User.ThirdPersonRig.HipToolBoneOffset, m_attachHip, out result);
    }

    public bool TryGetAimAttach(out QTransform result)
    {
        return TryGetAttach(m_tool.User.ThirdPersonRig.AimToolBone, m_tool.User.ThirdPersonRig.AimToolBoneOffset, m_attachAim, out result);
    }

    private bool TryGetAttach(HumanBodyBones bone, QTransform animatedOffset, in ToolAttachData attachData, out QTransform result)
    {
        // Unless the attach data overrides the bone, the rig's bone is used and its animated
        // offset is always applied.
        var attachBone = attachData.OverrideAttach ? attachData.OverrideBone : bone;
        bool animateOverride = attachData.OverrideAttach ? attachData.OverrideBoneAnimate : true;

        // HumanBodyBones.LastBone selects the user's root transform instead of a bone.
        // GetBoneTransform returns null for a bone the avatar does not map, which yields Identity
        // and false.
        Transform transform = attachBone == HumanBodyBones.LastBone ? m_tool.User.transform : m_tool.User.Animator.GetBoneTransform(attachBone);
        if (transform != null)
        {
            result = animateOverride ? QTransform.CalculateWorldTransform(animatedOffset, transform) : new QTransform(transform);
            return true;
        }

        result = QTransform.Identity;
        return false;
    }
}
