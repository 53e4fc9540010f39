using System;
using Rock;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Invokes UnityEvents when the parent train enters or leaves the selected states.
/// </summary>
public class TrainStateEvent : MonoBehaviour
{
    [SerializeField, Tooltip("Objects will be active when train is in these in-progress states (not finished transitions)."), EnumFlag]
    TrainState m_runningStates;
    [SerializeField, Tooltip("Objects will be active when train is in these final states (finished transitions)."), EnumFlag]
    TrainState m_finalStates;
    [SerializeField, Tooltip("Event which is fired when train enters state(s) selected above.")]
    UnityEvent m_activated;
    [SerializeField, Tooltip("Event which is fired when train leaves state(s) selected above.")]
    UnityEvent m_deactivated;
    [SerializeField, Tooltip("Event which is fired when train is in state(s) during awake.")]
    UnityEvent m_activatedAwake;
    [SerializeField, Tooltip("Event which is fired when train is not in state(s) during awake.")]
    UnityEvent m_deactivatedAwake;

    Train m_train;
    Action m_updateState;

    bool m_currentState;

    [Display("IsActive", "Whether object should be active in current train state or not.")]
    bool Editor_IsStateActive => IsStateActive(GetComponentInParent<Train>());

    public bool IsStateActive(Train train)
    {
        if (train != null)
        {
            // Uses the final mask once the transition has finished, otherwise the running mask.
            // Any shared flag counts as active.
            var states = train.HasFinished ? m_finalStates : m_runningStates;
            return ((states & train.State) != 0);
        }

        return false;
    }

    void Awake()
    {
        m_train = GetComponentInParent<Train>();
        m_updateState = UpdateState;
    }

    void OnEnable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged += m_updateState;

            // This is re-evaluated on every enable, so the awake events fire again after a
            // disable/enable cycle.
            m_currentState = IsStateActive(m_train);
            (m_currentState ? m_activatedAwake : m_deactivatedAwake).Invoke();
        }
    }

    void OnDisable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged -= m_updateState;
        }
    }

    void Start()
    {
        // Only continues when there is no parent Train, where IsStateActive is always false, so
        // m_deactivatedAwake fires.
        if (m_train != null)
            return;
        m_currentState = IsStateActive(m_train);
        (m_currentState ? m_activatedAwake : m_deactivatedAwake).Invoke();
    }

    void UpdateState()
    {
        // Events fire only when the result flips, not on every state change.
        if (m_currentState != IsStateActive(m_train))
        {
            m_currentState = !m_currentState;
            RaiseEvents();
        }
    }

    void RaiseEvents()
    {
        (m_currentState ? m_activated : m_deactivated).Invoke();
    }
}
