/*
 * On state entry, reads a desired duration from one float parameter and writes a speed multiplier
 * to another, chosen so the state lasts about that long. The multiplier is clamped between the
 * configured minimum and maximum speeds. Parameter names are hashed after deserialization, and
 * only the hashes are used at runtime.
 */
using UnityEngine;

[SharedBetweenAnimators]
public class AnimationStateDuration : StateMachineBehaviour, ISerializationCallbackReceiver
{
    [SerializeField, AnimatorParameter(AnimatorControllerParameterType.Float), Tooltip("Input float parameter which contains desired duration of the animation")]
    private string m_duration = default;

    [SerializeField, AnimatorParameter(AnimatorControllerParameterType.Float), Tooltip("Output float parameter which will contain speed multiplier for state")]
    private string m_speedMultiplier = default;

    [SerializeField, Tooltip("Minimum allowed animation speed")]
    private float m_minSpeed = 0f;

    [SerializeField, Tooltip("Maximum allowed animation speed")]
    private float m_maxSpeed = 10f;

    private int m_durationHash = default;
    private int m_speedMultiplierHash = default;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        float duration = animator.GetFloat(m_durationHash);
        // A zero duration asks for the state to finish at once, so the maximum speed is written.
        if (duration == 0f)
        {
            animator.SetFloat(m_speedMultiplierHash, m_maxSpeed);
        }
        else if (stateInfo.speedMultiplier == 0f)
        {
            // When the state's current multiplier is zero, the formula below would yield zero, so
            // the multiplier is set to 1.
            animator.SetFloat(m_speedMultiplierHash, 1f);
        }
        else if (duration > 0f)
        {
            // For example, a 2-second state at multiplier 1 with a desired duration of 0.5 gives 1
            // × 2 / 0.5 = 4, which lies within the default range of 0 to 10. A negative duration
            // writes nothing, so the output keeps its previous value.
            float speedMultiplier = Mathf.Clamp(stateInfo.speedMultiplier * stateInfo.length / duration, m_minSpeed, m_maxSpeed);
            animator.SetFloat(m_speedMultiplierHash, speedMultiplier);
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        m_durationHash = Animator.StringToHash(m_duration);
        m_speedMultiplierHash = Animator.StringToHash(m_speedMultiplier);
    }
}
