/*
 * Runs the death UnityEvent when the Health's events report a DeathEvent, and enables or disables
 * the death objects by whether health is at or below zero.
 */
using UnityEngine;
using UnityEngine.Events;

public class Death : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Health m_health;

    [SerializeField]
    [Tooltip("Event invoked on object's death")]
    private UnityEvent m_deathEvent;

    [SerializeField]
    private ObjectList m_deathObjects = ObjectList.Empty;

    private EventSubscriber<DeathEvent> m_death;

    private void Awake()
    {
        m_death.Init(m_health.Events, OnDeath);
    }

    private void OnEnable()
    {
        m_death.Subscribe();
        // Reapplied here and in Start so the death objects match the current health after
        // re-enabling.
        m_deathObjects.Enable(m_health.Level <= 0);
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
    }

    private void Start()
    {
        m_deathObjects.Enable(m_health.Level <= 0);
    }

    private void OnDeath(DeathEvent evt)
    {
        m_deathObjects.Enable(m_health.Level <= 0);

        m_deathEvent.Invoke();
    }
}
