/*
 * Shows a module's health as two sliders: m_fill jumps to the new level on each
 * HealthChangedEvent, while m_fillHighlight lags behind and then slides toward it. After a change,
 * a callback delayed by m_changeInterval starts the routine, which moves the highlight by
 * m_moveSpeed per second and stops once both sliders match. Modules without health hide the
 * container.
 */
using UnityEngine;
using UnityEngine.UI;

public class ModuleBlockHealthUi : ModuleBlockUi
{
    [SerializeField, NotNull]
    private GameObject m_container;
    [SerializeField, NotNull]
    private Slider m_fill;
    [SerializeField, NotNull]
    private Slider m_fillHighlight;
    [SerializeField]
    private float m_moveSpeed = 0.3f;
    [SerializeField]
    private float m_changeInterval = 2;

    private EventInstance<HealthChangedEvent> m_healthEvent;
    private readonly EventHandler<HealthChangedEvent> m_healthChanged;
    private readonly RoutineRun m_routine;

    public ModuleBlockHealthUi()
    {
        // Handler and routine are created once so the same delegate instance is subscribed in
        // OnEnable and unsubscribed in OnDisable.
        m_healthChanged = OnHealthChanged;
        m_routine = new RoutineRun(this, AnimateHealth);
    }

    private void OnEnable()
    {
        DrillshipObjectHealth health = Module.Health;
        if (health != null)
        {
            m_healthEvent = health.Events.GetEvent<HealthChangedEvent>();
            m_healthEvent.Subscribe(m_healthChanged);
            m_fill.normalizedValue = health.Level;
            m_fillHighlight.normalizedValue = health.Level;
            m_container.SetActive(true);
        }

        else
        {
            m_container.SetActive(false);
        }
    }

    private void OnDisable()
    {
        if (!m_healthEvent.IsNull)
            m_healthEvent.Unsubscribe(m_healthChanged);
    }

    private void OnHealthChanged(HealthChangedEvent eventArgs)
    {
        m_fill.normalizedValue = eventArgs.NewHealthLevel;
        this.OnUpdate(m_changeInterval, s =>
        {
            if (s.isActiveAndEnabled)
                s.m_routine.IsRunning = true;
        });
    }

    private object AnimateHealth()
    {
        m_fillHighlight.normalizedValue = Mathf.MoveTowards(
                m_fillHighlight.normalizedValue,
                m_fill.normalizedValue,
                m_moveSpeed * Time.deltaTime);

        return m_fillHighlight.normalizedValue != m_fill.normalizedValue ? null : RoutineRun.YieldBreak;
    }
}
