/*
 * Invokes a UnityEvent when a DamageEvent of one of the selected damage types arrives through the
 * assigned GameObjectEvents, only while the component is enabled.
 */
using UnityEngine;
using UnityEngine.Events;

public class DamageTakenEvent : MonoBehaviour
{
    [SerializeField, EnumMask(typeof(DamageType))] private uint m_damageTypes;
    [SerializeField] private UnityEvent m_damageTaken;
    [SerializeField, NotNull] private GameObjectEvents m_events;

    private EventSubscriber<DamageEvent> m_damage;

    private void Awake()
    {
        m_damage.Init(m_events, OnDamage);
    }

    private void OnEnable()
    {
        m_damage.Subscribe();
    }

    private void OnDisable()
    {
        m_damage.Unsubscribe();
    }

    private void OnDamage(DamageEvent eventArgs)
    {
        // The mask is rebuilt from the stored bits on each event.
        var enumMask = new EnumMask<DamageType>(m_damageTypes);
        if (enumMask.IsSet(eventArgs.DamageType))
        {
            m_damageTaken.Invoke();
        }
    }
}
