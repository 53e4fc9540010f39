/*
 * Drives every IslandTimelineElement from one combined timeline value: the index of the island's
 * current state in m_states, plus that state's normalized time. Each Update schedules a job that
 * evaluates every element's curves off the main thread. LateUpdate waits for that job, then
 * applies the results on the main thread. Evaluate does both steps at once on the calling thread.
 * The shared m_jobHandle is completed before elements are touched again, so the job and the main
 * thread never use CurveResults at the same time.
 */
using System;
using System.Runtime.InteropServices;
using Unity.Jobs;
using UnityEngine;


[ExecuteInEditMode, DefaultExecutionOrder(-9)]
public class IslandTimeHandler : MonoBehaviour
{
    /// <summary>
    /// The position of a state in this array is the integer part of the timeline time, so it must
    /// match the timeline's state order.
    /// </summary>
    [SerializeField, Tooltip("Island states in same order as in timeline")]
    private IslandState[] m_states = EmptyArray<IslandState>.Value;
    [SerializeField, NotNull, Tooltip("Apply time changes to various elements")]
    private IslandTimelineElement[] m_elements = EmptyArray<IslandTimelineElement>.Value;

    [Display] public float StateNormalizedTime
    {
        get => TryGetTime(out float t) ? t : -1f;
    }

    [Display] public IslandState CurrentState => Island.CurrentState;

    [Display] public float StateTime => Island.Current != null ? Island.Current.StateElapsedTime : 0f;

    [Display] public float StateDuration => Island.CurrentState != null ? Island.CurrentState.LengthSeconds : 0f;

    [Display] public float StateRemainingTime => Island.Current != null ? Island.Current.StateRemainingTime : 0f;

    public ReadOnlySpan<IslandTimelineElement> Elements => m_elements;
    
    private string m_name;

    private JobHandle m_jobHandle;
    private float m_jobTime;

    [Button] private void Editor_FillStates()
    {
        m_states = Island.Current.States.ToArray();
    }

    /// <summary>
    /// Rotates the states right by one, so [A, B, C] becomes [C, A, B].
    /// </summary>
    [Button] private void Editor_CycleStates()
    {
        if (m_states != null && m_states.Length > 1)
        {
            var temp = m_states[m_states.Length - 1];
            Array.Copy(m_states, 0, m_states, 1, m_states.Length - 1);
            m_states[0] = temp;
        }
    }

    private void Awake()
    {
        m_name = name;
    }

    private void Update()
    {
        if (DevSettings.Instance.DisableIslandTimeline)
            return;
        // m_jobTime is kept for LateUpdate so that Apply gets the same time the job evaluated at.
        // The GCHandle lets the job reach the managed array, and the job frees it after running.
        if (TryGetTime(out m_jobTime))
        {
            var job = new IslandTimeHandlerJob
            {
                StateNormalizedTime = m_jobTime,
                Handle = GCHandle.Alloc(m_elements)
            };
            m_jobHandle = job.Schedule();
        }
    }

    private void LateUpdate()
    {
        if (DevSettings.Instance.DisableIslandTimeline)
            return;
        // Waits until the scheduled job has written CurveResults. Completing a default handle,
        // when no job was scheduled, returns at once.
        m_jobHandle.Complete();
        foreach (var element in m_elements)
        {
            element.Apply(m_jobTime, element.CurveResults);
        }
    }

    public void Evaluate(float stateNormalizedTime)
    {
        // Completes any pending job first, so the job does not write CurveResults while this loop
        // recalculates them.
        m_jobHandle.Complete();
        foreach (var element in m_elements)
        {
            element.CalculateResults(stateNormalizedTime);
            element.Apply(stateNormalizedTime, element.CurveResults);
        }
    }

    public void Evaluate()
    {
        if (TryGetTime(out float time))
            Evaluate(time);
    }

    private bool TryGetTime(out float stateNormalizedTime)
    {
        var island = Island.Current;
        if (island != null && island.State != null)
        {
            int index = Array.IndexOf(m_states, island.State);
            if (index >= 0)
            {
                // With m_states [A, B, C] and the island halfway through B, the time is 1 + 0.5 =
                // 1.5. A state that is not in m_states gives false, so Update schedules nothing
                // and StateNormalizedTime shows -1.
                stateNormalizedTime = index + island.NormalizedTime;
                return true;
            }
        }

        stateNormalizedTime = 0f;
        return false;
    }
}
