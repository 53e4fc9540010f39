/*
 * Invokes a configurable UnityEvent when the parent TrainRuntime's GameObjectEvents raises a death
 * event, adding that events component if it is absent. The subscription follows the enabled state,
 * so deaths that occur while this is disabled are ignored.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
///  Invoke a unity function when the drillship dies.
/// </summary>
public class DrillshipDeathEvent : MonoBehaviour
{
    [SerializeField]
    private UnityEvent m_event;

    private TrainRuntime m_runtime;
    private EventSubscriber<DeathEvent> m_death;

    private void Awake()
    {
        m_death.Init(GetComponentInParent<TrainRuntime>().gameObject.GetOrAddComponent<GameObjectEvents>(), OnDeath);
    }

    private void OnEnable()
    {
        m_death.Subscribe();
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        m_event.Invoke();
    }
}
