/*
 * Resets every listed animator trigger when the state is entered and when its state machine is
 * entered or exited. A trigger set before these points therefore does not stay pending into later
 * transitions.
 */
using UnityEngine;
using UnityEngine.Animations;

[SharedBetweenAnimators]
public class AnimationTriggerReset : StateMachineBehaviour
{
    [SerializeField, AnimatorParameter(AnimatorControllerParameterType.Trigger)]
    private AnimatorString[] m_triggers = EmptyArray<AnimatorString>.Value;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        foreach (AnimatorString animatorTrigger in m_triggers)
        {
            // Resets go through the controller playable passed to the callback, by each entry's
            // precomputed hash.
            controller.ResetTrigger(animatorTrigger.Hash);
        }
    }

    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller)
    {
        foreach (AnimatorString animatorTrigger in m_triggers)
        {
            controller.ResetTrigger(animatorTrigger.Hash);
        }
    }

    public override void OnStateMachineExit(Animator animator, int stateMachinePathHash, AnimatorControllerPlayable controller)
    {
        foreach (AnimatorString animatorTrigger in m_triggers)
        {
            controller.ResetTrigger(animatorTrigger.Hash);
        }
    }
}
