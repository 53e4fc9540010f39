/*
 * On entering its state, cross-fades the same layer to one listed state picked uniformly at
 * random. The transition uses fixed-time duration and start offset values.
 */
using UnityEngine;
using UnityEngine.Animations;

[SharedBetweenAnimators]
public class AnimatorRandomState : StateMachineBehaviour
{
    [SerializeField] private float m_transitionDuration = 0.25f;
    [SerializeField] private float m_fixedTime = 0.25f;
    [SerializeField, AnimatorState(MatchLayer = true)] private AnimatorString[] m_states = EmptyArray<AnimatorString>.Value;

    /// <summary>
    /// At least one state is required because an empty array would make the index lookup in
    /// OnStateEnter fail.
    /// </summary>
    [Validate("States cannot be empty")]
    protected bool ValidateStatesNotEmpty => m_states.Length > 0;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        // The integer Random.Range excludes its upper bound, giving an index from 0 to Length - 1.
        var state = m_states[Random.Range(0, m_states.Length)];
        controller.CrossFadeInFixedTime(state.Hash, m_transitionDuration, layerIndex, m_fixedTime);
    }
}
