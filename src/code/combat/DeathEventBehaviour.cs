/*
 * Invokes a UnityEvent when a DeathEvent arrives whose damage type is in the configured list, or
 * for any death when the list is empty.
 */
using UnityEngine;
using UnityEngine.Events;

public class DeathEventBehaviour : MonoBehaviour
{
    [SerializeField, Tooltip("Event priority, minus one is default (by order of subscription")] 
    private int m_priority = -1;
    [SerializeField, Tooltip("Event is invoked when killed by one of the specified damage types or by anything, if damage types are left empty.")] 
    private DamageType[] m_damageTypes = EmptyArray<DamageType>.Value;
    [SerializeField, NotNull]
    private GameObjectEvents m_events;
    [SerializeField]
    private UnityEvent m_event;

    private EventSubscriber<DeathEvent> m_death;

    private void Awake()
    {
        m_death.Init(m_events, OnDeath);
    }

    private void OnEnable()
    {
        // Subscribes with the configured priority; -1 keeps subscription order.
        m_death.Subscribe(m_priority);
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        // Example: with types [Lava], an Explosive death invokes nothing.
        if (m_damageTypes.Length == 0 || ArrayHelper.Contains(m_damageTypes, eventArgs.DamageType) )
        {
            m_event.Invoke();
        }
    }
}
