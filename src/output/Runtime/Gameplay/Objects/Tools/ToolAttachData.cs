/*
 * Per-tool attachment overrides and look-angle placement; CalculatePlacement clamps the look angle
 * and blends between the forward, up and down offsets.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Gameplay changes to tool attachment
/// </summary>
[Serializable]
public struct ToolAttachData
{
    /// <summary>
    /// Use this instead of default(ToolAttachData), whose zeroed limits would clamp every angle to
    /// 0 so that only LookForwardOffset would apply.
    /// </summary>
    public static readonly ToolAttachData Default = new ToolAttachData
    {
        OverrideBone = HumanBodyBones.LastBone,
        MaxLookUpAngle = -89.999f,
        MaxLookDownAngle = 89.999f,
    };

    [Tooltip("Override ThirdPersonRig tool attachment bone")] 
    public bool OverrideAttach;
    
    [Tooltip("Bone to attach the tool to, use LastBone to attach directly to character transform")] 
    [FormerlySerializedAs("ForceBone")]
    public HumanBodyBones OverrideBone;
    
    [Tooltip("Apply attach transform animations on top of override bone")]
    public bool OverrideBoneAnimate;
    
    public Vector3 LookForwardOffset;
    public Vector3 LookUpOffset;
    public Vector3 LookDownOffset;
    
    [Range(-89.999f, 89.999f)] public float MaxLookUpAngle;
    [Range(-89.999f, 89.999f)] public float MaxLookDownAngle;
    
    public void CalculatePlacement(float angle, out Vector3 localOffset, out float localAngle)
    {
        localAngle = Mathf.Clamp(angle, MaxLookUpAngle, MaxLookDownAngle);
        // Positive angles look down: 45 gives the point halfway from LookForwardOffset to
        // LookDownOffset, -45 gives the point halfway toward LookUpOffset, and the clamp keeps the
        // blend factor below 1.
        localOffset = localAngle > 0 ? 
            Vector3.Lerp(LookForwardOffset, LookDownOffset, localAngle / 90f) : 
            Vector3.Lerp(LookForwardOffset, LookUpOffset, -localAngle / 90f);
    }
}
