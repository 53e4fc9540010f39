using System;
using UnityEngine;

/// <summary>Receives the instances added to and removed from a <see cref="TrackingHandler{T}"/>.</summary>
public interface ITrackingHandlerCallback<in T>
{
    void OnAdded(T instance);
    void OnRemoved(T instance);
}

/// <summary>Callbacks of a tracked type; callbacks may subscribe and unsubscribe while being called.</summary>
public class TrackingCallbacks<T>
{
    private ITrackingHandlerCallback<T>[] m_callbacks = Array.Empty<ITrackingHandlerCallback<T>>();

    public void Subscribe(ITrackingHandlerCallback<T> callback)
    {
        Array.Resize(ref m_callbacks, m_callbacks.Length + 1);
        m_callbacks[m_callbacks.Length - 1] = callback;
    }

    public bool Unsubscribe(ITrackingHandlerCallback<T> callback)
    {
        int index = Array.IndexOf(m_callbacks, callback);
        if (index < 0)
            return false;
        var callbacks = new ITrackingHandlerCallback<T>[m_callbacks.Length - 1];
        Array.Copy(m_callbacks, 0, callbacks, 0, index);
        Array.Copy(m_callbacks, index + 1, callbacks, index, callbacks.Length - index);
        m_callbacks = callbacks;
        return true;
    }

    internal void OnAdded(T instance)
    {
        foreach (var callback in m_callbacks)
            callback.OnAdded(instance);
    }

    internal void OnRemoved(T instance)
    {
        foreach (var callback in m_callbacks)
            callback.OnRemoved(instance);
    }
}

/// <summary>Live instances of a type, in the order they were added, with callbacks on changes.</summary>
public static class TrackingHandler<T> where T : class
{
    private static readonly OrderedHashSet<T> m_instances = new OrderedHashSet<T>();

    public static readonly TrackingCallbacks<T> Callbacks = new TrackingCallbacks<T>();

    public static OrderedHashSet<T>.Reader Instances => m_instances;

    /// <summary>The instance added last, null when there is none.</summary>
    public static T Instance => m_instances.Count > 0 ? m_instances[m_instances.Count - 1] : null;

    public static bool AddInstance(T instance)
    {
        if (!m_instances.Add(instance))
            return false;
        Callbacks.OnAdded(instance);
        return true;
    }

    public static bool RemoveInstance(T instance)
    {
        if (!m_instances.Remove(instance))
            return false;
        Callbacks.OnRemoved(instance);
        return true;
    }

    /// <summary>Moves a tracked instance to the end of the instances (it becomes <see cref="Instance"/>).</summary>
    public static void MoveInstanceLast(T instance)
    {
        if (m_instances.Remove(instance))
            m_instances.Add(instance);
    }

    /// <summary>Subscribes the callback; with initialize it is called for the instances that already exist.</summary>
    public static void Subscribe(ITrackingHandlerCallback<T> callback, bool initialize = true)
    {
        Callbacks.Subscribe(callback);
        if (initialize)
        {
            foreach (var instance in m_instances.ToArray())
                callback.OnAdded(instance);
        }
    }

    /// <summary>Unsubscribes the callback; with deinitialize it is called as removed for the existing instances.</summary>
    public static void Unsubscribe(ITrackingHandlerCallback<T> callback, bool deinitialize = true)
    {
        if (Callbacks.Unsubscribe(callback) && deinitialize)
        {
            foreach (var instance in m_instances.ToArray())
                callback.OnRemoved(instance);
        }
    }
}

/// <summary>Behaviour tracked by <see cref="TrackingHandler{T}"/> while enabled.</summary>
public abstract class TrackingBehaviour<T> : MonoBehaviour where T : TrackingBehaviour<T>
{
    public static OrderedHashSet<T>.Reader Instances => TrackingHandler<T>.Instances;
    public static T Instance => TrackingHandler<T>.Instance;
    public static TrackingCallbacks<T> Callbacks => TrackingHandler<T>.Callbacks;

    protected virtual void OnEnable()
    {
        TrackingHandler<T>.AddInstance((T)this);
    }

    protected virtual void OnDisable()
    {
        TrackingHandler<T>.RemoveInstance((T)this);
    }
}

/// <summary>Access to the tracked instances of a type.</summary>
public readonly struct TrackingInfo<T> where T : class
{
}
