/*
 * Places a tool in first person and drives the user's first-person hands from it. OnEnable
 * subscribes to the hands' AnimatorMove and AnimatorIK events when the user has hands, then snaps
 * the tool to the camera pivot. The move handler keeps the hands animator on m_handsRoot, and the
 * IK handler points the hands at the target and hint transforms. Each LateUpdate sums the
 * first-person effect transforms into one pose and passes it to the user's camera effects.
 */
using System;
using UnityEngine;
using static FirstPersonUtils;

/// <summary>
/// Positions tool visual based on first person camera
/// </summary>
public class ToolFirstPersonPlacement : MonoBehaviour
{
    [NotNull]
    [SerializeField] private Transform[] m_firstPersonEffects = EmptyArray<Transform>.Value;
    [NotNull]
    [SerializeField] private Tool m_tool;
    [SerializeField] private Transform m_firstPersonCameraPivot;
    [NotNull]
    [SerializeField, Tooltip("Root for first person hands")] private Transform m_handsRoot;
    [SerializeField, Tooltip("Target for left hand IK")] private Transform m_leftHandTarget;
    [SerializeField, Tooltip("Target for right hand IK")] private Transform m_rightHandTarget;
    [SerializeField, Tooltip("Hint for left elbow IK")] private Transform m_leftElbowHint;
    [SerializeField, Tooltip("Hint for right elbow IK")] private Transform m_rightElbowHint;

    /// <summary>
    /// Created once in Awake so the same delegate instances are added in OnEnable and removed in
    /// OnDisable.
    /// </summary>
    private Action<Animator> m_onAnimatorMove;
    private Action<Animator, int> m_onAnimatorIK;
    
    public Tool Tool => m_tool;
    public Transform FirstPersonPivot => m_firstPersonCameraPivot;

    public Transform HandsRoot
    {
        get => m_handsRoot;
        set => m_handsRoot = value;
    }
    public Transform LeftHandTarget
    {
        get => m_leftHandTarget;
        set => m_leftHandTarget = value;
    }
    public Transform RightHandTarget 
    {
        get => m_rightHandTarget;
        set => m_rightHandTarget = value;
    }
    public Transform LeftElbowHint
    {
        get => m_leftElbowHint; 
        set => m_leftElbowHint = value;
    }
    public Transform RightElbowHint 
    { 
        get => m_rightElbowHint;
        set => m_rightElbowHint = value;
    }
    
    private void Reset()
    {
        m_tool = GetComponentInParent<Tool>();
    }
    
    private void Awake()
    {
        m_onAnimatorMove = OnHandsAnimatorMove;
        m_onAnimatorIK = OnHandsAnimatorIK;
        
        // Runs only when no hands root is assigned; because it is in Awake, it runs before
        // OnEnable subscribes the handlers that read m_handsRoot.
        if (m_handsRoot == null)
        {
            OldHandsUpgrade.UpgradeWeaponHierarchy(this);
        }
    }
    
    private void OnEnable()
    {
        if (m_tool.User.Hands != null)
        {
            m_tool.User.Hands.AnimatorMove += m_onAnimatorMove;
            m_tool.User.Hands.AnimatorIK += m_onAnimatorIK;
        }

        UpdatePlacement();
    }

    private void OnDisable()
    {
        if (m_tool.User.Hands != null)
        {
            m_tool.User.Hands.AnimatorMove -= m_onAnimatorMove;
            m_tool.User.Hands.AnimatorIK -= m_onAnimatorIK;
        }
    }

    private void LateUpdate()
    {
        if (m_tool.User.CameraEffects != null)
        {
            var animEffects = QTransform.Identity;
            foreach (var eff in m_firstPersonEffects)
            {
                // Positions add up and each rotation multiplies on the left, so with effects A
                // then B the orientation is B × A; the result is set through AnimationEffects,
                // which updates the camera transform at once.
                animEffects.Position += eff.localPosition;
                animEffects.Orientation = eff.localRotation * animEffects.Orientation;
            }

            m_tool.User.CameraEffects.AnimationEffects = animEffects;
        }
    }
    
    private void OnHandsAnimatorMove(Animator animator)
    {
        // Hands visibility follows whether the hands root is active in the hierarchy, and is
        // checked on every animator move.
        m_tool.User.Hands.SetVisible(m_handsRoot.gameObject.activeInHierarchy);
        animator.transform.SetPositionAndRotation(m_handsRoot.position, m_handsRoot.rotation);
    }
    
    public void OnHandsAnimatorIK(Animator animator, int layerIndex)
    {
        animator.SetIK(AvatarIKGoal.LeftHand, m_leftHandTarget);
        animator.SetIK(AvatarIKGoal.RightHand, m_rightHandTarget);
        animator.SetIK(AvatarIKHint.LeftElbow, m_leftElbowHint);
        animator.SetIK(AvatarIKHint.RightElbow, m_rightElbowHint);
    }

    private void UpdatePlacement()
    {
        // The tool's local pose is reset first, so the transform measured against
        // m_firstPersonCameraPivot starts from an identity local pose on the tool's parent.
        m_tool.transform.localScale = Vector3.one;
        m_tool.transform.localRotation = Quaternion.identity;
        m_tool.transform.localPosition = Vector3.zero;

        var localTransform = QTransform.CalculateLocalTransform(m_firstPersonCameraPivot, m_tool.transform);
        QTransform.CalculateParentTransform(m_tool.transform.parent, localTransform).
            AssignTo(m_tool.transform);
    }
}
