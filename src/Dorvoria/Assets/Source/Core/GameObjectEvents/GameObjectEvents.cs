using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Events of a game object: one handler list per event data type, raised by anyone and delivered to its subscribers.</summary>
public class GameObjectEvents : MonoBehaviour
{
    private readonly Dictionary<Type, object> m_events = new Dictionary<Type, object>(8);

    /// <summary>The event of the data type, created on first use.</summary>
    public EventInstance<T> GetEvent<T>()
    {
        if (!m_events.TryGetValue(typeof(T), out var list))
        {
            list = new InvocationList<T>();
            m_events.Add(typeof(T), list);
        }
        return (InvocationList<T>)list;
    }

    public void Raise<T>(T args) => Raise(ref args);

    public void Raise<T>(ref T args)
    {
        if (m_events.TryGetValue(typeof(T), out var list))
            ((InvocationList<T>)list).Invoke(ref args);
    }

    public void Subscribe<T>(EventHandler<T> handler) => GetEvent<T>().Subscribe(handler);

    public bool Unsubscribe<T>(EventHandler<T> handler) => GetEvent<T>().Unsubscribe(handler);
}

/// <summary>Events of game objects reached through the object or one of its components.</summary>
public static class GameObjectEventsExtensions
{
    /// <summary>Raises the event on the game object's events, if it has them.</summary>
    public static void Raise<T>(this GameObject gameObject, T args)
    {
        if (gameObject.TryGetComponent(out GameObjectEvents events))
            events.Raise(ref args);
    }

    /// <summary>The event of the game object, a null instance when it has no events.</summary>
    public static EventInstance<T> GetEvent<T>(this GameObject gameObject)
    {
        return gameObject.TryGetComponent(out GameObjectEvents events) ? events.GetEvent<T>() : default;
    }

    public static bool Subscribe<T>(this GameObject gameObject, EventHandler<T> handler)
    {
        if (!gameObject.TryGetComponent(out GameObjectEvents events))
            return false;
        events.Subscribe(handler);
        return true;
    }

    public static bool Unsubscribe<T>(this GameObject gameObject, EventHandler<T> handler)
    {
        return gameObject.TryGetComponent(out GameObjectEvents events) && events.Unsubscribe(handler);
    }
}
