/*
 * Fires UnityEvents placed at points on the island timeline when the timeline time passes them. It
 * uses no curves, so SetCurves is empty and Apply gets an empty result span.
 */
using System;
using UnityEngine;
using UnityEngine.Events;


public class IslandTimeEvent : IslandTimelineElement
{
    [Serializable]
    public struct Element
    {
        public float Time;
        public UnityEvent Event;
    }
    
    [SerializeField] private Element[] m_elements = EmptyArray<Element>.Value;
    [SerializeField, Tooltip("Maximum age of the event to consider invoking it.")]
    private float m_threshold = 0.05f;

    private float m_lastTime;
    
    public override void SetCurves()
    {
    }

    public override void Apply(float stateNormalizedTime, Span<float> curveResults)
    {
        // An event fires once when its Time falls in (prevTime, curTime]. Going from 1.2 to 1.25,
        // an event at 1.22 fires. If time moves backward, from 1.5 to 1.3, the previous time is
        // dropped and the window is (1.25, 1.3]. A large jump, from 0.5 to 2.0, only reaches back
        // by m_threshold, to 1.95, so older events are skipped.
        float prevTime = Mathf.Max(m_lastTime <= stateNormalizedTime ? m_lastTime : -1f, stateNormalizedTime - m_threshold);
        float curTime = stateNormalizedTime;
        foreach (var element in m_elements)
        {
            if (element.Time > prevTime && element.Time <= curTime)
            {
                element.Event.Invoke();
            }
        }

        m_lastTime = stateNormalizedTime;
    }
}
