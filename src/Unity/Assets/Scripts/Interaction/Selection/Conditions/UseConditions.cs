/*
 * Builds ready-made use conditions, all in Enable mode: an active-and-enabled check and several
 * distance checks. The distance lambdas read CurrentUserContext.Current when they run, not when
 * they are built. They must therefore be tested inside a CurrentUserContext scope, as GetState and
 * Validate open one.
 */
using UnityEngine;

/// <summary>
/// Database of useable conditions.
/// </summary>
public static class UseConditions
{
    public static UseCondition<Behaviour> IsActive(System.Action<Behaviour> notifyAction) => IsActive<Behaviour>(notifyAction);
    public static UseCondition<T> IsActive<T>(System.Action<T> notifyAction)
    where T : Behaviour
    {
        return new UseCondition<T>(nameof(IsActive), UseConditionMode.Enable, (s) => s.isActiveAndEnabled, notifyAction);
    }

    public static UseCondition<Behaviour> IsNear(float distance) => IsNear<Behaviour>(distance, NotifyTooFar);
    public static UseCondition<T> IsNear<T>(System.Func<T, float> distanceGetter)
    where T : Behaviour
    {
        return IsNear<T>(distanceGetter, NotifyTooFar);
    }

    public static UseCondition<Behaviour> IsNear(float distance, System.Action<Behaviour> notifyAction) => IsNear<Behaviour>(distance, notifyAction);
    /// <summary>
    /// notifyAction takes Behaviour, so one notifier such as NotifyTooFar serves any derived T.
    /// </summary>
    public static UseCondition<T> IsNear<T>(float distance, System.Action<Behaviour> notifyAction)
    where T : Behaviour
    {
        // The user is looked up on each test, so one condition instance works for every user.
        return new UseCondition<T>(nameof(IsNear), UseConditionMode.Enable, (s) => IsWithinDistance(CurrentUserContext.Current, s.transform, distance), notifyAction);
    }

    public static UseCondition<T> IsNear<T>(float distance, System.Func<T, Transform> transformGetter)
    where T : Behaviour => IsNear(distance, transformGetter, NotifyTooFar);

    public static UseCondition<T> IsNear<T>(float distance, System.Func<T, Transform> transformGetter, System.Action<Behaviour> notifyAction)
    where T : Behaviour
    {
        return new UseCondition<T>(nameof(IsNear), UseConditionMode.Enable, (s) => IsWithinDistance(CurrentUserContext.Current, transformGetter(s), distance), notifyAction);
    }

    public static UseCondition<T> IsNear<T>(System.Func<T, float> distanceGetter, System.Action<T> notifyAction)
    where T : Behaviour
    {
        return new UseCondition<T>(nameof(IsNear), UseConditionMode.Enable, (s) => IsWithinDistance(CurrentUserContext.Current, s.transform, distanceGetter(s)), notifyAction);
    }

    /// <summary>
    /// The caller's testFunc decides alone, but failures still report the name IsNear and notify
    /// with NotifyTooFar.
    /// </summary>
    public static UseCondition<T> IsNear<T>(System.Func<T, bool> testFunc)
    where T : Behaviour
    {
        return new UseCondition<T>(nameof(IsNear), UseConditionMode.Enable, (s) => testFunc(s), NotifyTooFar);
    }

    public static bool IsWithinDistance(GameObject user, Transform distanceFrom, float maxUseDistance)
    {
        // Squared lengths are compared, so no square root is taken. For example, a user at (3,4,0)
        // and a target at the origin give 25; with maxUseDistance 5 the limit is 25, and 25 > 25
        // is false, so the boundary counts as near. A negative distance squares to the same limit
        // as a positive one.
        if ((user.transform.position - distanceFrom.transform.position).sqrMagnitude > maxUseDistance * maxUseDistance)
        {
            return false;
        }

        return true;
    }

    public static readonly System.Action<Behaviour> NotifyDisabled = (x) => HudNotifications.Add("CannotUseDisabled");
    public static readonly System.Action<Behaviour> NotifyTooFar = (x) => HudNotifications.Add("CannotUseTooFar");

    /// <summary>
    /// This must stay below NotifyDisabled, because static initializers run in text order and would
    /// otherwise capture a null notifier.
    /// </summary>
    public static readonly UseCondition<Behaviour> IsComponentActive = IsActive(NotifyDisabled);
}
