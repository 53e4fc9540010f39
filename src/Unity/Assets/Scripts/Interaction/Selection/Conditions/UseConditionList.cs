using System;
using System.Collections.Generic;
using UnityEngine;

public struct UseConditionInfo
{
    public string DebugName;
    public UseConditionMode Mode;
    public int Index;

    public UseConditionInfo(string debugName, UseConditionMode mode, int index)
    {
        DebugName = debugName;
        Mode = mode;
        Index = index;
    }
}

public static class UseConditionListExtensions
{
    /// <summary>
    /// Adds <see cref="UseCondition"/> with cast of behaviour type to list.
    /// </summary>
    public static void Add<T, U>(this UseConditionList<T> list, UseCondition<U> condition) where T : class, U where U : class
    {
        list.Add(condition.CastTo<T>());
    }

    /// <summary>
    /// Copies active conditions from <paramref name="otherList"/> into <paramref name="list"/> with type cast.
    /// </summary>
    public static void Add<T, U>(this UseConditionList<T> list, UseConditionList<U> otherList) where T : class, U where U : class
    {
        foreach (var condition in otherList)
        {
            list.Add<T, U>(condition);
        }
    }

    /// <summary>
    /// Tests the condition.
    /// </summary>
    /// <param name="condition">The condition to test.</param>
    /// <param name="conditionIndex">Index of the condition for notification.</param>
    /// <param name="instance">Objects instance.</param>
    /// <param name="mask">Required test mask for testing this condition.</param>
    /// <param name="failedCondition">Failed condition. Valid only on failed test.</param>
    /// <returns>True on success, false on failed test.</returns>
    public static bool Test<T>(this UseCondition<T> condition, int conditionIndex, T instance, UseConditionMode mask, out UseConditionInfo failedCondition)
    where T : class
    {
        if ((condition.Mode & mask) != 0 && !condition.TestHandler(instance))
        {
            failedCondition = new UseConditionInfo(condition.DebugName, condition.Mode, conditionIndex);
            return false;
        }
        failedCondition = default;
        return true;
    }

    /// <summary>
    /// Tests the condition.
    /// </summary>
    /// <param name="condition">The condition to test.</param>
    /// <param name="instance">Objects instance.</param>
    /// <param name="mask">Required test mask for testing this condition.</param>
    /// <returns>True on success, false on failed test.</returns>
    public static bool Test<T>(this UseCondition<T> condition, T instance, UseConditionMode mask)
    where T : class
    {
        return ((condition.Mode & mask) == 0 || condition.TestHandler(instance));
    }

    public static UseState GetState<T>(this IUseConditionList<T> list, T instance, GameObject user)
    where T : class
    {
        using (var context = new CurrentUserContext(user))
        {
            // common test
            if (list.Test(instance, UseConditionMode.Enable | UseConditionMode.Access, out var failedCondition))
            {
                return UseState.Usable;
            }

            // notify only object is testing itself
            if ((failedCondition.Mode & UseConditionMode.Enable) != 0)
            {
                return UseState.Disabled;
            }

            return UseState.Inaccessible;
        }
    }

    /// <summary>
    /// Test conditions and notifies player on failed test.
    /// </summary>
    /// <param name="list">List of conditions to test.</param>
    /// <param name="instance">Instance object of the condition.</param>
    /// <param name="user">The user to test with conditions.</param>
    /// <param name="testModeMask">Modes of conditions to test.</param>
    /// <param name="failedCondition">The condition which failed.</param>
    /// <returns>True on success, false on failed test.</returns>
    public static bool Validate<T>(this IUseConditionList<T> list, T instance, GameObject user, UseConditionMode testModeMask, out UseConditionInfo failedCondition)
    where T : class
    {
        using var context = new CurrentUserContext(user);
        return list.Test(instance, testModeMask, out failedCondition);
    }

    /// <summary>
    /// Validates use for given user and notifies user about failure.
    /// </summary>
    public static bool Validate<T>(this IUseConditionList<T> list, T instance, GameObject user, UseConditionMode testModeMask, UseConditionMode notifyModeMask)
    where T : class
    {
        using var context = new CurrentUserContext(user);

        // success - immediately finish
        if (list.Test(instance, testModeMask, out var failedCondition))
        {
            return true;
        }
        
        // notify only object is testing itself
        if (user == Player.Local && (failedCondition.Mode & notifyModeMask) != 0)
        {
            list.Nofity(instance, failedCondition.Index);
        }
        return false;
    }
}

/// <summary>
/// Read-only list of <see cref="UseCondition{T}"/> conditions.
/// </summary>
/// <seealso cref="IUseConditionList{T}"/>
public class UseConditionList<T> : IUseConditionList<T>, IEnumerable<UseCondition<T>>
where T : class
{
    private List<UseCondition<T>> m_conditions = new List<UseCondition<T>>();

    public int Count => m_conditions.Count;
    public UseCondition<T> this[int index] { get => m_conditions[index]; set => m_conditions[index] = value; }

    public ListReader<UseCondition<T>> Conditions => m_conditions;

    public void Add(UseCondition<T> condition)
    {
        m_conditions.Add(condition);
    }

    public void Add(string name, UseConditionMode mode, Func<T, bool> test, Action<T> notify)
    {
        Add(new UseCondition<T>(name, mode, test, notify));
    }

    public void Add(string name, UseConditionMode mode, Func<T, bool> test) => Add(name, mode, test, _ => { });

    public bool Test(T instance, UseConditionMode mask, out UseConditionInfo failedCondition)
    {
        for (int i = 0, cnt = m_conditions.Count; i < cnt; i++)
        {
            if (!m_conditions[i].Test(i, instance, mask, out failedCondition))
            {
                return false;
            }
        }
        failedCondition = default;
        return true;
    }

    public void Nofity(T instance, int conditionIndex)
    {
        m_conditions[conditionIndex].NotifyHandler(instance);
    }

    public List<UseCondition<T>>.Enumerator GetEnumerator()
    {
        return m_conditions.GetEnumerator();
    }

    IEnumerator<UseCondition<T>> IEnumerable<UseCondition<T>>.GetEnumerator()
    {
        return GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
