/*
 * Tracks an AI's aggro target. A target stays the current enemy until DeaggroTime seconds pass
 * since the last aggro or it goes inactive. A different target may take over only once more than
 * SwitchTime seconds have passed.
 */
using UnityEngine;

public struct Aggro
{
    public float SwitchTime;
    public float DeaggroTime;

    public float LastAggroTime;
    public Target LastAggroEnemy;

    public Target CurrentEnemy
    {
        get
        {
            if (Time.time - LastAggroTime < DeaggroTime && LastAggroEnemy != null && LastAggroEnemy.IsActive)
            {
                return LastAggroEnemy;
            }

            return null;
        }
    }

    public float AggroTime => Mathf.Max(0, Time.time - LastAggroTime);

    public void Initialize(float switchTime, float deaggroTime)
    {
        SwitchTime = switchTime;
        DeaggroTime = deaggroTime;

        LastAggroEnemy = null;
        // float.MinValue makes AggroTime huge, so the first target is always accepted.
        LastAggroTime = float.MinValue;
    }

    public bool TryToSwitchTarget(Target newAggressiveTarget)
    {
        // A non-positive DeaggroTime turns aggro off entirely.
        if (DeaggroTime <= 0)
            return false;

        // The same target just refreshes the timer; with SwitchTime 2 and the last aggro 3 s ago,
        // a new target replaces it.
        if (newAggressiveTarget == LastAggroEnemy || AggroTime > SwitchTime)
        {
            // True only when the enemy actually changed.
            bool retVal = (newAggressiveTarget != LastAggroEnemy);

            LastAggroEnemy = newAggressiveTarget;
            LastAggroTime = Time.time;

            return retVal;
        }

        return false;
    }

    public bool TryGetCurrentEnemy(out Target enemy)
    {
        enemy = CurrentEnemy;
        return (enemy != null);
    }
}
