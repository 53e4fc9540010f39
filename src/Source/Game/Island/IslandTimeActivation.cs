/*
 * Decides every frame whether the island's time lies in a window and switches two object lists in
 * opposite directions. The window runs from a start state plus an offset to an end state plus an
 * offset. Elapsed time is the current state's length times its normalized time. Both bounds come
 * from Island.Current.GetDeltaTime relative to the current state, all in seconds. When start lies
 * after end, the window wraps around.
 */
using System;
using UnityEngine;

public class IslandTimeActivation : MonoBehaviour
{
    [DisplayAttribute("IsActive", "Are we in active state based on conditions above?")]
    bool Editor_IsStateActive
    {
        get
        {
            return Island.Current != null && IsActivated(Island.CurrentState, Island.Current.NormalizedTime);
        }
    }

    [SerializeField]
    [Tooltip("Island state from which is object active")]
    private IslandState m_startState;

    [SerializeField]
    [Tooltip("Time offset in seconds for the start state")]
    private float m_startTimeOffset;

    [SerializeField]
    [Tooltip("Island state to which is object active")]
    private IslandState m_endState;

    [SerializeField]
    [Tooltip("Time offset in seconds for the end state")]
    private float m_endTimeOffset;

    [SerializeField]
    [Space]
    [Tooltip("Objects which are activate when island is in state(s) selected above.")]
    private UnityEngine.Object[] m_activatedObjects = EmptyArray<UnityEngine.Object>.Value;

    [SerializeField]
    [Tooltip("Objects which are inactive when island is in state(s) selected above.")]
    private UnityEngine.Object[] m_deactivatedObjects = EmptyArray<UnityEngine.Object>.Value;

    /// <summary>
    /// Example: the state is 100 s long and at normalized time 0.5, giving 50 s. With start 40 and
    /// end 10, start &gt; end, so the test is "≥40 or &lt;10" and the result is active. With no
    /// current island the result is false.
    /// </summary>
    public bool IsActivated(IslandState currentState, float currentNormalizedTime)
    {
        if (Island.Current != null)
        {
            float currentTime = currentState.LengthSeconds * currentNormalizedTime;
            float start = Island.Current.GetDeltaTime(currentState, m_startState) + m_startTimeOffset;
            float end = Island.Current.GetDeltaTime(currentState, m_endState) + m_endTimeOffset;

            if (start <= end)
            {
                return currentTime >= start && currentTime < end;
            }
            else
            {
                return currentTime >= start || currentTime < end;
            }
        }

        return false;
    }

    private void UpdateState()
    {
        bool isActive = IsActivated(Island.CurrentState, Island.CurrentNormalizedTime);

        m_activatedObjects.OrEmpty().SetActive(isActive);
        m_deactivatedObjects.OrEmpty().SetActive(!isActive);
    }

    /// <summary>
    /// Polled every frame because the result depends on continuously advancing normalized time, not
    /// only on state changes.
    /// </summary>
    void Update()
    {
        UpdateState();
    }
}
