/*
 * Moves a ToggleAnimation between surface and non-surface as the parent Train's target changes.
 * OnEnable and Start set the animation directly to the current value. Update plays a transition
 * only when IsSurface differs from the last seen value.
 */
using UnityEngine;

public class TrainTargetAnimation : MonoBehaviour
{
    [SerializeField, NotNull]
    ToggleAnimation m_animation;

    Train m_train;
    bool m_isSurface;

    public bool IsSurface
    {
        get
        {
            // After a finished transition, only Deploy counts as surface.
            if (m_train.HasFinished)
                return m_train.State == TrainState.Deploy; // at deploy events, actual state will be already invalid
            
            return m_train.TargetSurface;
        }
    }

    void Awake()
    {
        m_train = GetComponentInParent<Train>();
    }

    void OnEnable()
    {
        if (m_train != null)
        {
            m_isSurface = IsSurface;
            m_animation.SetState(m_isSurface);
        }
    }

    void Start()
    {
        if (m_train != null)
        {
            m_isSurface = IsSurface;
            m_animation.SetState(m_isSurface);
        }
    }

    void Update()
    {
        if (m_train != null && m_isSurface != IsSurface)
        {
            m_isSurface = !m_isSurface;
            m_animation.TransitionTo(m_isSurface);
        }
    }
}
