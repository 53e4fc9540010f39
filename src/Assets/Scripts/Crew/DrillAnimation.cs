/*
 * Sets the drill animation from the parent train's state, on enable and on each TrainStateChanged.
 * Deploy passes false and Pack passes true, each starting at 1 if the train has finished and 0
 * otherwise. Surface and Underground pass true at 1. Any other state passes the inverse of
 * HasFinished at 0.
 */
using UnityEngine;

public class DrillAnimation : MonoBehaviour
{
    [NotNull]
    [SerializeField] private AnimationSpeedController m_controller;

    private Train m_train;
    private System.Action m_updateState;

    private void Awake()
    {
        m_train = GetComponentInParent<Train>();
        // The delegate is cached so that the same instance is added and removed.
        m_updateState = UpdateState;
    }

    private void OnEnable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged += m_updateState;
            UpdateState();
        }
    }

    private void OnDisable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged -= m_updateState;
        }
    }

    private void UpdateState()
    {
        if (m_train.State == TrainState.Deploy)
        {
            m_controller.SetState(false, m_train.HasFinished ? 1f : 0f);
        }
        else if (m_train.State == TrainState.Pack)
        {
            m_controller.SetState(true, m_train.HasFinished ? 1f : 0f);
        }
        else if (m_train.State == TrainState.Surface || m_train.State == TrainState.Underground)
        {
            m_controller.SetState(true, 1f);
        }
        else
        {
            m_controller.SetState(!m_train.HasFinished, 0f);
        }
    }
}
