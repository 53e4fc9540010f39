/*
 * Ties one event subscription to the enabled state: Awake binds OnEvent to the handler list of the
 * serialized events, and enabling or disabling the behaviour subscribes or unsubscribes it.
 */
using UnityEngine;

/// <summary>Behaviour handling one event of a <see cref="GameObjectEvents"/> while enabled.</summary>
public abstract class EventHandlerBehaviour<T> : MonoBehaviour
{
    [SerializeField, NotNull]
    private GameObjectEvents m_events;

    private EventSubscriber<T> m_subscriber;

    protected GameObjectEvents Events => m_events;

    protected virtual void Reset()
    {
        m_events = GetComponentInParent<GameObjectEvents>();
    }

    protected virtual void Awake()
    {
        // This runs before OnEnable, which needs the event and handler set here.
        m_subscriber.Init(m_events, OnEvent);
    }

    protected virtual void OnEnable()
    {
        m_subscriber.Subscribe();
    }

    protected virtual void OnDisable()
    {
        m_subscriber.Unsubscribe();
    }

    protected abstract void OnEvent(T args);
}
