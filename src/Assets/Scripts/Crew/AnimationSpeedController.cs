using UnityEngine;

/// <summary>
/// Plays one animator state forward (on) or backward (off) from a point of the transition (0 start, 1 done).
/// </summary>
public class AnimationSpeedController : MonoBehaviour
{
    [NotNull, SerializeField]
    private Animator m_animator;
    [SerializeField, AnimatorState]
    private AnimatorString m_state;
    [SerializeField]
    private int m_layer;
    [SerializeField, Tooltip("Speed of the animation, negated when played backward")]
    private float m_speed = 1;

    public void SetState(bool isOn, float normalizedTime)
    {
        m_animator.speed = isOn ? m_speed : -m_speed;
        m_animator.Play(m_state.Hash, m_layer, isOn ? normalizedTime : 1 - normalizedTime);
    }
}
