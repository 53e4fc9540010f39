using UnityEngine;

/// <summary>One event of a <see cref="GameObjectEvents"/>: raises it and manages its handlers.</summary>
public struct EventInstance<T>
{
    private InvocationList<T> m_list;

    public EventInstance(InvocationList<T> list) => m_list = list;

    public bool IsNull => m_list == null;

    public void Init(GameObjectEvents events) => this = events.GetEvent<T>();

    public void Raise(T args) => m_list.Invoke(ref args);

    public void Raise(ref T args) => m_list.Invoke(ref args);

    /// <summary>Raises the event when the instance is initialized.</summary>
    public bool TryRaise(T args)
    {
        if (m_list == null)
            return false;
        m_list.Invoke(ref args);
        return true;
    }

    public void Subscribe(EventHandler<T> handler, int priority = -1) => m_list.Subscribe(handler, priority);

    public bool Unsubscribe(EventHandler<T> handler) => m_list != null && m_list.Unsubscribe(handler);

    public static implicit operator EventInstance<T>(InvocationList<T> list) => new EventInstance<T>(list);
}

/// <summary>Event together with the game object it belongs to.</summary>
public readonly struct EventCachedInstance<T>
{
    public readonly GameObject GameObject;
    public readonly EventInstance<T> Event;

    public EventCachedInstance(GameObjectEvents events)
    {
        GameObject = events.gameObject;
        Event = events.GetEvent<T>();
    }
}

/// <summary>Handler of one event of one <see cref="GameObjectEvents"/>, subscribed and unsubscribed at will.</summary>
public struct EventSubscriber<T>
{
    private EventInstance<T> m_event;
    private EventHandler<T> m_handler;
    private bool m_isSubscribed;

    public EventHandler<T> Handler => m_handler;

    public void Init(GameObjectEvents events, EventHandler<T> handler)
    {
        Unsubscribe();
        m_event = events.GetEvent<T>();
        m_handler = handler;
    }

    /// <summary>Subscribes the handler; priority minus one keeps the order of subscription.</summary>
    public void Subscribe(int priority = -1)
    {
        if (m_isSubscribed)
            return;
        m_event.Subscribe(m_handler, priority);
        m_isSubscribed = true;
    }

    public void Unsubscribe()
    {
        if (!m_isSubscribed)
            return;
        m_event.Unsubscribe(m_handler);
        m_isSubscribed = false;
    }
}

/// <summary>Handler which follows the events of a changing object, remembering the events it is subscribed to.</summary>
public struct EventCachedSubscriber<T>
{
    private EventHandler<T> m_handler;
    private GameObjectEvents m_events;

    public EventCachedSubscriber(EventHandler<T> handler)
    {
        m_handler = handler;
        m_events = null;
    }

    public EventHandler<T> Handler => m_handler;

    public void Init(EventHandler<T> handler)
    {
        Unsubscribe();
        m_handler = handler;
    }

    public void Subscribe(GameObjectEvents events)
    {
        Unsubscribe();
        if (events == null)
            return;
        events.Subscribe(m_handler);
        m_events = events;
    }

    public void Subscribe(GameObject gameObject) => Subscribe(GetEvents(gameObject));

    /// <summary>Moves the subscription to the object's events when they differ from the current ones.</summary>
    public void UpdateSubscription(GameObject gameObject)
    {
        var events = GetEvents(gameObject);
        if (events != m_events)
            Subscribe(events);
    }

    public void Unsubscribe()
    {
        if (m_events is null)
            return;
        if (m_events != null)
            m_events.Unsubscribe(m_handler);
        m_events = null;
    }

    private static GameObjectEvents GetEvents(GameObject gameObject)
    {
        return gameObject != null && gameObject.TryGetComponent(out GameObjectEvents events) ? events : null;
    }
}
