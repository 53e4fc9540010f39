/*
 * Places the get-up for a single-clip rig: the agent goes to m_getUpOffset taken in root bone
 * space and faces the root bone's forward flattened onto the horizontal plane.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.Serialization;

public class RagdollBlenderGeneric : RagdollBlenderBase
{
    [SerializeField, Tooltip("Get up offset relative to root bone")]
    private Vector3 m_getUpOffset;

    [NotNull, SerializeField, FormerlySerializedAs("m_getUpBack")]
    private AnimationClip m_getUpClip;
    
    protected override void Calculate(out Data data)
    {
        Transform rootBone = Ragdoll.SkinnedMesh.rootBone;
        // Zeroing y before normalizing keeps the agent upright.
        var offsetForward = Vector3.Scale(rootBone.forward, new Vector3(1, 0, 1));

        data.RootBone = rootBone;
        data.Clip = m_getUpClip;
        data.AgentPosition = rootBone.TransformPoint(m_getUpOffset);
        data.AgentRotation = Quaternion.LookRotation(offsetForward.normalized, Vector3.up);
    }
}
