using System.Collections.Generic;

public readonly struct DrillshipSystemChanged<T>
{
    public readonly T Module;
    public readonly bool Added;

    public DrillshipSystemChanged(T module, bool added)
    {
        Module = module;
        Added = added;
    }
}

internal class DrillshipSystemStorage<T> : HashSet<T>
{
    public readonly InvocationList<DrillshipSystemChanged<T>> Events;

    public DrillshipSystemStorage(int defaultModuleCapacity, int defaultHandlerCapacity) : base(defaultModuleCapacity)
    {
        Events = new InvocationList<DrillshipSystemChanged<T>>(defaultHandlerCapacity);
    }

    public bool Register(T module)
    {
        if (Add(module))
        {
            DrillshipSystemChanged<T> change = new DrillshipSystemChanged<T>(module, true);
            Events.Invoke(ref change);
            return true;
        }
        return false;
    }

    public bool Unregister(T module)
    {
        if (Remove(module))
        {
            DrillshipSystemChanged<T> change = new DrillshipSystemChanged<T>(module, false);
            Events.Invoke(ref change);
            return true;
        }
        return false;
    }

    public static implicit operator DrillshipSystem<T>(DrillshipSystemStorage<T> storage) => new DrillshipSystem<T>(storage);
}

/// <summary>
/// Provides read-only access to a certain type of drillship modules.
/// </summary>
public readonly struct DrillshipSystem<T>
{
    private readonly DrillshipSystemStorage<T> m_storage;

    public HashSetReader<T> Modules => m_storage;

    internal DrillshipSystem(DrillshipSystemStorage<T> storage) { m_storage = storage; }

    /// <summary>
    /// Attempts to register the module, returns true only if the module wasn't registered before.
    /// </summary>
    public bool Register(T module) => m_storage.Register(module);

    /// <summary>
    /// Attempts to unregister the module, returns true only if the module was in the system before.
    /// </summary>
    public bool Unregister(T module) => m_storage.Unregister(module);

    /// <summary>
    /// Subscribes a handler to <see cref="DrillshipSystemChanged{T}"/> events.
    /// </summary>
    /// <param name="invokeHandlers">If true, the handler will be invoked for every registered module.</param> 
    public void Subscribe(EventHandler<DrillshipSystemChanged<T>> handler, bool invokeHandlers = false)
    {
        m_storage.Events.Subscribe(handler);
        if (invokeHandlers)
        {
            InvokeHandler(handler, true);
        }
    }

    /// <summary>
    /// Unsubscribes a handler from <see cref="DrillshipSystemChanged{T}"/> events.
    /// </summary>
    /// <param name="invokeHandlers">If true, the handler will be invoked with `Added = false` for every registered module.</param> 
    /// <returns>Returns false if the handler was not subscribed.</returns>
    public bool Unsubscribe(EventHandler<DrillshipSystemChanged<T>> handler, bool invokeHandlers = false)
    {
        if(m_storage.Events.Unsubscribe(handler))
        {
            if (invokeHandlers)
            {
                InvokeHandler(handler, false);
            }
            return true;
        }
        return false;
    }

    private void InvokeHandler(EventHandler<DrillshipSystemChanged<T>> handler, bool added)
    {
        foreach (T module in m_storage)
        {
            handler(new DrillshipSystemChanged<T>(module, added));
        }
    }
}
