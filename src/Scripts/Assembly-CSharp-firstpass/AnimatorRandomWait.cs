/*
 * Keeps a countdown in a float animator parameter. On state entry the parameter is set to a
 * Gaussian random wait, and each state update subtracts the frame time. The name is hashed after
 * deserialization, and only the hash is used at runtime.
 */
using UnityEngine;

[SharedBetweenAnimators]
public class AnimatorRandomWait : StateMachineBehaviour, ISerializationCallbackReceiver
{
    [SerializeField, AnimatorParameter(AnimatorControllerParameterType.Float), Tooltip("Remaining time parameter, gets initialized in OnStateEnter and decremented in OnStateUpdate")]
    private string m_remainingTime = default;

    [SerializeField, Tooltip("Mean wait time")]
    private float m_waitMean = 2f;

    [SerializeField, Tooltip("Wait time deviation")]
    private float m_waitDeviation = 2f;

    private int m_remainingTimeHash = default;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        // A value of 1,000,000 or more is left as it is on entry, so setting the parameter that
        // high keeps the countdown from being reinitialized.
        if (animator.GetFloat(m_remainingTimeHash) < 1000000f)
        {
            animator.SetFloat(m_remainingTimeHash, RandomUtil.Gaussian(m_waitDeviation, m_waitMean));
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
        // The value is not floored, so it keeps falling below zero. For example, 2.0 at 60 frames
        // per second drops about 0.0167 per update and reaches zero after about 120 updates.
        animator.SetFloat(m_remainingTimeHash, animator.GetFloat(m_remainingTimeHash) - Time.deltaTime);
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        // The hash is computed once here, so the per-frame update never hashes the name.
        m_remainingTimeHash = Animator.StringToHash(m_remainingTime);
    }
}
