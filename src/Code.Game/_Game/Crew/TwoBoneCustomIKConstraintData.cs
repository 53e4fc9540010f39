/*
 * Serialized settings for the custom two-bone IK constraint: the root, mid and tip bones, an
 * optional hint, the three blend weights and a target pose. The job binder reads the bone
 * transforms directly. It binds the weights and the target to animated properties through the name
 * strings below, so those fields feed the job at runtime.
 */
using System;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Animations.Rigging;

[Serializable]
public struct TwoBoneCustomIKConstraintData : IAnimationJobData, ICustomTwoBoneIKConstraintData
{
    [SerializeField] private Transform m_root;
    [SerializeField] private Transform m_mid;
    [SerializeField] private Transform m_tip;
    /// <summary>
    /// Fields marked SyncSceneToStream have their scene values pushed into the animation stream,
    /// where the job reads them.
    /// </summary>
    [SyncSceneToStream, SerializeField] private Transform m_hint;

    [SyncSceneToStream,SerializeField, Range(0f, 1f)] private float m_targetPositionWeight;
    [SyncSceneToStream,SerializeField, Range(0f, 1f)] private float m_targetRotationWeight;
    [SyncSceneToStream,SerializeField, Range(0f, 1f)] private float m_hintWeight;

    /// <summary>
    /// Read-only in the inspector; the constraint component resets it during validation.
    /// </summary>
    [SyncSceneToStream, SerializeField, ReadOnlyField] private Quaternion m_targetRotation;

    [SyncSceneToStream, SerializeField, ReadOnlyField]
    private Vector3 m_targetPosition;

    public Transform Root
    {
        get => m_root;
        set => m_root = value;
    }

    public Transform Mid
    {
        get => m_mid;
        set => m_mid = value;
    }

    public Transform Tip
    {
        get => m_tip;
        set => m_tip = value;
    }

    public Transform Hint
    {
        get => m_hint;
        set => m_hint = value;
    }

    /// <summary>
    /// The weight setters clamp to 0..1. Assigning the backing fields directly skips this.
    /// </summary>
    public float TargetPositionWeight
    {
        get => m_targetPositionWeight;
        set => m_targetPositionWeight = Mathf.Clamp01(value);
    }

    public float TargetRotationWeight
    {
        get => m_targetRotationWeight;
        set => m_targetRotationWeight = Mathf.Clamp01(value);
    }

    public float HintWeight
    {
        get => m_hintWeight;
        set => m_hintWeight = Mathf.Clamp01(value);
    }
    
    public Vector3 TargetPosition
    {
        get => m_targetPosition;
        set => m_targetPosition = value;
    }

    public Quaternion TargetRotation
    {
        get => m_targetRotation;
        set => m_targetRotation = value;
    }

    // ICustomTwoBoneIKConstraintData

    string ICustomTwoBoneIKConstraintData.TargetPositionWeightFloatProperty =>
        ConstraintsUtils.ConstructConstraintDataPropertyName("m_targetPositionWeight");

    /// <summary>
    /// Each name string must match its field name, because the binder binds animated properties by
    /// that name. Renaming a field breaks the binding.
    /// </summary>
    string ICustomTwoBoneIKConstraintData.TargetRotationWeightFloatProperty =>
        ConstraintsUtils.ConstructConstraintDataPropertyName("m_targetRotationWeight");

    string ICustomTwoBoneIKConstraintData.HintWeightFloatProperty =>
        ConstraintsUtils.ConstructConstraintDataPropertyName("m_hintWeight");

    string ICustomTwoBoneIKConstraintData.TargetPositionVector3Property =>
        ConstraintsUtils.ConstructConstraintDataPropertyName("m_targetPosition");

    string ICustomTwoBoneIKConstraintData.TargetRotationQuaternionProperty =>
        ConstraintsUtils.ConstructConstraintDataPropertyName("m_targetRotation");

    bool IAnimationJobData.IsValid()
    {
        // Requires all three bones, with tip under mid under root. The rotation must differ from
        // the all-zero default; identity passes.
        return m_tip != null && m_mid != null && m_root != null && m_tip.IsChildOf(m_mid) && m_mid.IsChildOf(m_root) && m_targetRotation != default;
    }

    void IAnimationJobData.SetDefaultValues()
    {
        // Resets to no bones, full weights, and a neutral target of identity rotation at the
        // origin.
        m_root = null;
        m_mid = null;
        m_tip = null;
        m_hint = null;
        m_targetPositionWeight = 1f;
        m_targetRotationWeight = 1f;
        m_hintWeight = 1f;
        m_targetRotation = Quaternion.identity;
        m_targetPosition = Vector3.zero;
    }
}
