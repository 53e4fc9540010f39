/*
 * Ordered handler lists that raise events. Subscriptions go into a list kept sorted by priority.
 * Invocations run over a cached array of the handlers, and any subscription change discards that
 * array. The list type decides whether a throwing handler ends the run or is logged and skipped.
 * InvocationList calls each handler with the event data; InvocationActionList calls parameterless
 * handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Event handler receiving the event data.</summary>
public delegate void EventHandler<T>(T args);

public enum InvocationListType
{
    /// <summary>An exception in a handler stops the invocation.</summary>
    Private,
    /// <summary>Handlers are independent: an exception in one is logged and the others still run.</summary>
    Public,
}

public enum InvocationListCallOrder
{
    Forward,
    Backward,
}

/// <summary>Ordered handlers: those with a priority (0 or more) first, lowest first, then those without (-1) in subscription order.</summary>
public abstract class InvocationListBase<TDelegate> where TDelegate : Delegate
{
    private struct Entry
    {
        public TDelegate Handler;
        public int Priority;
    }

    private readonly List<Entry> m_entries;
    private TDelegate[] m_snapshot;

    public readonly InvocationListType Type;
    public readonly InvocationListCallOrder CallOrder;

    protected InvocationListBase(int capacity, InvocationListType type, InvocationListCallOrder callOrder)
    {
        m_entries = new List<Entry>(capacity);
        Type = type;
        CallOrder = callOrder;
    }

    public void Subscribe(TDelegate handler, int priority = -1)
    {
        int index = m_entries.Count;
        if (priority >= 0)
        {
            // The new entry goes before the first unprioritized entry or the first with a higher
            // priority, so equal priorities keep subscription order; e.g. with priorities [0, 2,
            // -1], a new 2 is inserted at index 2.
            index = m_entries.FindIndex(s => s.Priority < 0 || s.Priority > priority);
            if (index < 0)
                index = m_entries.Count;
        }
        m_entries.Insert(index, new Entry { Handler = handler, Priority = priority });
        // Drops the cached array so the next invocation rebuilds it; an invocation already running
        // keeps iterating its old array.
        m_snapshot = null;
    }

    public bool Unsubscribe(TDelegate handler)
    {
        // Only the first matching entry is removed, so a handler subscribed twice stays subscribed
        // once.
        int index = m_entries.FindIndex(s => s.Handler == handler);
        if (index < 0)
            return false;
        m_entries.RemoveAt(index);
        m_snapshot = null;
        return true;
    }

    /// <summary>
    /// Add and Remove are aliases of Subscribe, without a priority, and of Unsubscribe, with its
    /// result discarded.
    /// </summary>
    public void Add(TDelegate handler) => Subscribe(handler);

    public void Remove(TDelegate handler) => Unsubscribe(handler);

    /// <summary>Handlers in call order, unchanged by subscriptions made while invoking.</summary>
    protected TDelegate[] GetHandlers()
    {
        if (m_snapshot == null)
        {
            m_snapshot = m_entries.ConvertAll(s => s.Handler).ToArray();
            // Backward reverses the whole order: unprioritized handlers run first, latest
            // subscription first, then the prioritized ones from the highest priority down.
            if (CallOrder == InvocationListCallOrder.Backward)
                Array.Reverse(m_snapshot);
        }
        return m_snapshot;
    }

    protected bool HandleException(Exception exception)
    {
        // This serves as an exception filter: returning false lets the exception leave Invoke,
        // which ends the run for Private lists.
        if (Type != InvocationListType.Public)
            return false;
        Debug.LogException(exception);
        return true;
    }
}

/// <summary>List of <see cref="EventHandler{T}"/> invoked with the event data.</summary>
public class InvocationList<T> : InvocationListBase<EventHandler<T>>
{
    public InvocationList(int capacity = 4) : base(capacity, InvocationListType.Private, InvocationListCallOrder.Forward) { }

    public InvocationList(InvocationListType type, InvocationListCallOrder callOrder) : base(4, type, callOrder) { }

    public void Invoke(T args) => Invoke(ref args);

    public void Invoke(ref T args)
    {
        foreach (var handler in GetHandlers())
        {
            try
            {
                handler(args);
            }
            catch (Exception e) when (HandleException(e))
            {
            }
        }
    }
}

/// <summary>List of parameterless handlers.</summary>
public class InvocationActionList : InvocationListBase<Action>
{
    public InvocationActionList(int capacity) : base(capacity, InvocationListType.Private, InvocationListCallOrder.Forward) { }

    public void Invoke()
    {
        foreach (var handler in GetHandlers())
        {
            try
            {
                handler();
            }
            catch (Exception e) when (HandleException(e))
            {
            }
        }
    }
}
