/*
 * Holds a character's tool attachment settings: which humanoid bone a tool attaches to at the hip
 * and when aiming, an optional offset transform for each, left and right hand IK weights, and the
 * character slots. Other code reads these through the read-only properties.
 * EvaluateCharacterSlotTransforms walks the slots in array order and has each one evaluate its
 * constraint.
 */
using UnityEngine;

/// <summary>
/// Information about character structure
/// </summary>
public class ThirdPersonRig : MonoBehaviour
{
    [SerializeField] [Tooltip("Weapon attach bone when having weapon at hip, LastBone attaches to character transform")] 
    private HumanBodyBones m_hipAttachBone = HumanBodyBones.UpperChest;
    
    [SerializeField] [Tooltip("Transform storing relative offset for hip attach point (relative to hip attach bone)")]
    private Transform m_hipBoneOffset;
    
    [SerializeField] [Tooltip("Weapon attach bone when aiming, LastBone attaches to character transform")]
    private HumanBodyBones m_aimAttachBone = HumanBodyBones.Head;
    
    [SerializeField] [Tooltip("Transform storing relative offset for aim attach point (relative to aim attach bone)")]
    private Transform m_aimBoneOffset;
    
    [SerializeField] [Tooltip("Weight of left hand IK, animation can use it to turn IK off")] 
    private float m_leftIKWeight = 1f;
    
    [SerializeField] [Tooltip("Weight of left hand IK, animation can use it to turn IK off")] 
    private float m_rightIKWeight = 1f;
    
    [SerializeField, ValidateChildComponents] [Tooltip("Character slots used to attach tools")]
    private CharacterSlot[] m_slots = EmptyArray<CharacterSlot>.Value;

    public HumanBodyBones HipToolBone => m_hipAttachBone;
    /// <summary>
    /// With no offset transform assigned, the hip attach point falls back to QTransform.Identity
    /// and the tool sits exactly on HipToolBone; AimToolBoneOffset below follows the same rule.
    /// </summary>
    public QTransform HipToolBoneOffset => m_hipBoneOffset != null ? QTransform.Local(m_hipBoneOffset) : QTransform.Identity;
    public HumanBodyBones AimToolBone => m_aimAttachBone;
    public QTransform AimToolBoneOffset => m_aimBoneOffset != null ? QTransform.Local(m_aimBoneOffset) : QTransform.Identity;

    public float LeftHandIKWeight => m_leftIKWeight;
    public float RightHandIKWeight => m_rightIKWeight;
    
    public ArrayReader<CharacterSlot> Slots => m_slots;

    private void Start()
    {
    }

    public void EvaluateCharacterSlotTransforms()
    {
        foreach(var slot in m_slots)
        {
            slot.EvaluateConstraint();
        }
    }
}
