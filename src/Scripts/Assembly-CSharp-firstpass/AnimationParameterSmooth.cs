/*
 * Moves an output float animator parameter toward an input float parameter by at most a fixed
 * amount per second, and snaps the output to the input when the state machine is entered. Both
 * names are hashed once after deserialization, and the callbacks use only those hashes.
 */
using UnityEngine;

[SharedBetweenAnimators]
public class AnimationParameterSmooth : StateMachineBehaviour, ISerializationCallbackReceiver
{
    [SerializeField, NotNull] private string m_inputParameter = default;
    [SerializeField, NotNull] private string m_outputParameter = default;
    [SerializeField] private float m_maxChangePerSecond = 1f;

    private int m_inputParameterHash = default;
    private int m_outputParameterHash = default;

    /// <summary>
    /// Entering the state machine sets the output equal to the input, so smoothing starts from the
    /// current input rather than from a stale output.
    /// </summary>
    public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
    {
        animator.SetFloat(m_outputParameterHash, animator.GetFloat(m_inputParameterHash));
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float input = animator.GetFloat(m_inputParameterHash);
        float output = animator.GetFloat(m_outputParameterHash);
        float maxChange = m_maxChangePerSecond * Time.deltaTime;

        // The step is clamped to the frame's allowed change; for example, a rate of 1 and a
        // deltaTime of 0.02 allow 0.02, so an output of 0 and an input of 1 move the output to
        // 0.02 this frame.
        output += Mathf.Clamp(input - output, -maxChange, maxChange);

        animator.SetFloat(m_outputParameterHash, output);
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        // The hashes are computed here once, so the per-frame callbacks never hash strings.
        m_inputParameterHash = Animator.StringToHash(m_inputParameter);
        m_outputParameterHash = Animator.StringToHash(m_outputParameter);
    }
}
