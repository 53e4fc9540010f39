/*
 * Pairs a named test with a failure notifier under a mode flag, so a list can run tests selected
 * by a mask.
 */
using System;
using UnityEngine;

/// <summary>
/// Condition for objects useable by tools.
/// </summary>
/// <seealso cref="UseConditionList{T}"/>
/// <seealso cref="UseConditions"/>
public struct UseCondition<T>
where T : class
{
    public string DebugName;
    public UseConditionMode Mode;
    public Func<T, bool> TestHandler;
    public Action<T> NotifyHandler;

    public UseCondition(string debugName, UseConditionMode mode, Func<T, bool> test, Action<T> notify)
    {
        DebugName = debugName;
        Mode = mode;
        TestHandler = test;
        NotifyHandler = notify;
    }

    /// <summary>
    /// Passes the same delegates to a derived U, which C# delegate contravariance allows.
    /// </summary>
    public UseCondition<U> CastTo<U>() 
    where U : class, T
    {
        return new UseCondition<U>(DebugName, Mode, TestHandler, NotifyHandler);
    }
}
