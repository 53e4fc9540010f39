/*
 * A leaf node that fires an animator trigger locally and sends its hash by RPC through the
 * Animator's NetworkIdentity. It finishes inside OnStart.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[NodeDescription("SetAnimatorTrigger", "Sets Animation trigger. Success when the trigger is set and sent successfully.")]
public class AnimatorTriggerNode : AiNode
{
    [Parameter]
    public Animator Animator;
    [Parameter]
    public AnimatorString AnimationTrigger;

    private NetworkIdentity m_identity;
    
    public override AiResult OnStart()
    {
        // When no NetworkIdentity is found, the node fails without setting the trigger.
        if (Animator.TryCacheComponentSafe(ref m_identity))
        {
            Animator.SetTrigger(AnimationTrigger);
            AnimatorTriggerRpc.SendRpc(m_identity, AnimationTrigger.Hash);
            return AiResult.Success;
        }
        return AiResult.Failure;
    }
    
    public override void OnStop() { }
    public override AiResult Tick() => null;
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new InvalidOperationException("Leaf node has no children");
    }
}
