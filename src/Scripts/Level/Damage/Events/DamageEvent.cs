/*
 * Carries one hit's damage amount, type, contact point and normal, along with the source object
 * and an optional tool. It also offers helpers to find who dealt the damage.
 */
using UnityEngine;

public struct DamageEvent
{
    public float Damage;
    public DamageType DamageType;
    public Vector3 HitPoint;
    public Vector3 HitNormal;
    public GameObject Source;
    public Tool Tool;

    public DamageEvent(float damage, DamageType damageType, Vector3 hitPoint, Vector3 hitNormal, GameObject source, Tool tool = null)
    {
        Damage = damage;
        DamageType = damageType;
        HitPoint = hitPoint;
        HitNormal = hitNormal;
        Source = source;
        Tool = tool;
    }
}

public static class DamageEventExtensions
{
    /// <summary>
    /// Prefers the tool's user. Otherwise it looks for a ToolUser on the source object itself, not
    /// its parents, and returns false when neither yields one.
    /// </summary>
    public static bool TryGetToolUser(this in DamageEvent damageEvent, out ToolUser user)
    {
        if (damageEvent.Tool != null)
        {
            user = damageEvent.Tool.User;
            return user != null;
        }

        if (damageEvent.Source == null)
        {
            user = null;
            return false;
        }

        return damageEvent.Source.TryGetComponent(out user);
    }

    public static bool TryGetTarget(this in DamageEvent damageEvent, out Target target)
    {
        // Succeeds only when a tool user is found and its self target is not null.
        if (damageEvent.TryGetToolUser(out ToolUser user) && user.GetSelfTarget() != null)
        {
            target = user.GetSelfTarget();
            return true;
        }

        target = null;
        return false;
    }
}
