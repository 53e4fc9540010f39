/*
 * Slows a NavMeshMovement as combined health drops. Each health change event recomputes a pooled
 * health ratio, and UpdateState applies the speed, angular speed and acceleration of the first
 * level whose threshold is at or above that ratio. If no level matches, it falls back to the
 * parameters captured in Awake, and disabling also restores those captured values.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class MovementImpairment : MonoBehaviour
{
    [NotNull, SerializeField] private NavMeshMovement m_movement;
    [SerializeField, Tooltip("When health level is above threshold, it will be considered full health for the purposes of calculation.")]
    private float m_healthyThreshold;

    private MovementImpairment.Element m_defaultParameters;
    private EventHandler<HealthChangedEvent> m_handler;

    [Display]
    public float CurrentLevel => CalculateCurrentLevel();
    [NotNull, SerializeField] private Health[] m_health = EmptyArray<Health>.Value;
    [SerializeField] private Element[] m_levels = EmptyArray<Element>.Value;

    private void Reset()
    {
        TryGetComponent(out m_movement);
    }

    private void Awake()
    {
        // Backup parameters assume that the initial state of movement component is correct
        m_defaultParameters.Speed = m_movement.Speed;
        m_defaultParameters.AngularSpeed = m_movement.Agent.angularSpeed;
        m_defaultParameters.Acceleration = m_movement.Agent.acceleration;
        // Cached delegate, so OnDisable unsubscribes the same instance that OnEnable subscribed.
        m_handler = OnHealthChanged;
    }

    private void OnEnable()
    {
        foreach (var healthComponent in m_health)
            healthComponent.Events.GetEvent<HealthChangedEvent>().Subscribe(m_handler);

        UpdateState();
    }

    private void OnDisable()
    {
        foreach (var healthComponent in m_health)
            healthComponent.Events.GetEvent<HealthChangedEvent>().Unsubscribe(m_handler);

        SetState(m_defaultParameters);
    }

    private void OnHealthChanged(HealthChangedEvent eventArgs)
    {
        UpdateState();
    }

    private float CalculateCurrentLevel()
    {
        float totalHealth = 0f;
        float maxHealth = 0f;

        foreach (var healthComponent in m_health)
        {
            // Count full health when above healthy threshold
            totalHealth += healthComponent.Level > m_healthyThreshold ? healthComponent.MaxHP : healthComponent.CurrentHP;
            maxHealth += healthComponent.MaxHP;
        }

        // With no health components this is 0 over 0, which gives NaN; NaN matches no threshold,
        // so the defaults apply.
        return totalHealth / maxHealth;
    }

    private void UpdateState()
    {
        float currentLevel = CalculateCurrentLevel();

        foreach (var item in m_levels)
        {
            // Relies on ascending order: with thresholds 0.3 and 0.7, a level of 0.65 picks the
            // 0.7 entry, 0.2 picks the 0.3 entry, and anything above 0.7 gets the defaults.
            if (currentLevel <= item.Threshold)
            {
                SetState(item);
                return;
            }
        }

        SetState(m_defaultParameters);
    }

    private void SetState(Element item)
    {
        m_movement.Speed = item.Speed;
        m_movement.Agent.angularSpeed = item.AngularSpeed;
        m_movement.Agent.acceleration = item.Acceleration;
    }

    [Validate]
    protected ValidationErrors ValidateElementsSorted()
    {
        if (ValidateAttribute.ApplyFix)
        {
            // With ApplyFix, the array is sorted ascending in place instead of being reported.
            Array.Sort(m_levels, (x, y) => x.Threshold.CompareTo(y.Threshold));
            return ValidationErrors.None;
        }

        float last = float.MinValue;
        foreach (var element in m_levels)
        {
            if (element.Threshold < last)
                return ValidationErrors.Create("Levels must be sorted by threshold from smallest to largest", true);
            if (element.Threshold == last)
                return (ValidationErrors)"Levels must have unique thresholds";
            last = element.Threshold;
        }
        return ValidationErrors.None;
    }

    [Serializable]
    public struct Element
    {
        [Range(0f, 1f), Tooltip("Movement parameters are applied when health is equal or smaller to this threshold")]
        public float Threshold;
        public float Speed;
        public float AngularSpeed;
        public float Acceleration;
    }
}
