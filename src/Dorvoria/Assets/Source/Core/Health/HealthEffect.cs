/*
 * Switches two sets of objects according to whether a Health's level is below a threshold:
 * m_enabledObjects are active below it and m_disabledObjects at or above it. CheckThreshold
 * applies the state unconditionally on enable and on start. Health changes go through
 * CheckThresholdChange, which toggles objects only when the level crosses the threshold.
 */
using UnityEngine;

public class HealthEffect : MonoBehaviour
{
    [SerializeField, NotNull, Tooltip("Health component of the object")]
    private Health m_health;
    [SerializeField, Range(0, 1), Tooltip("Health threshold")]
    private float m_threshold = 0.8f;
    [SerializeField, Tooltip("Objects enabled when health is below threshold")]
    private Object[] m_enabledObjects = EmptyArray<Object>.Value;
    [SerializeField, Tooltip("Objects disabled when health is below threshold")]
    private Object[] m_disabledObjects = EmptyArray<Object>.Value;
    /// <summary>
    /// Last applied state; it lets CheckThresholdChange do nothing unless the level actually
    /// crosses the threshold.
    /// </summary>
    private bool m_isUnderThreshold;
    private EventSubscriber<HealthChangedEvent> m_healthChanged;

    private void Awake()
    {
        m_healthChanged.Init(m_health.Events, OnHealthChanged);
    }

    private void OnEnable()
    {
        CheckThreshold();
        m_healthChanged.Subscribe();
    }

    private void OnDisable()
    {
        m_healthChanged.Unsubscribe();
    }

    private void Start()
    {
        CheckThreshold();
    }

    private void CheckThreshold()
    {
        // The comparison is strict, so a level exactly at the threshold does not count as under
        // it.
        m_isUnderThreshold = m_health.Level < m_threshold;
        OnThresholdCrossed(m_isUnderThreshold);
    }

    private void CheckThresholdChange()
    {
        bool isUnderThreshold = m_health.Level < m_threshold;

        if (m_isUnderThreshold != isUnderThreshold)
        {
            m_isUnderThreshold = isUnderThreshold;
            OnThresholdCrossed(isUnderThreshold);
        }
    }

    private void OnHealthChanged(HealthChangedEvent args)
    {
        CheckThresholdChange();
    }

    private void OnThresholdCrossed(bool isUnderThreshold)
    {
        UnityEngine.Extensions.SetActive(m_disabledObjects, !isUnderThreshold);
        UnityEngine.Extensions.SetActive(m_enabledObjects, isUnderThreshold);
    }
}
