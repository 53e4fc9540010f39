/*
 * Health for cogs. It scales incoming damage by the enemy damage setting, can ignore hits from
 * other cogs, and credits a player with each kill.
 */
using UnityEngine;
using UnityEngine.Networking;

public class CogHealth : Health
{
    [SerializeField] private bool m_enableFriendlyFire = true;

    protected override void OnDamage(DamageEvent obj)
    {
        // With friendly fire off, hits whose source has a CogHealth in its parents are dropped
        // entirely. A null source never counts as friendly.
        if (m_enableFriendlyFire || IsFriendly(obj.Source) == false)
        {
            obj.Damage *= GameSettings.Current.EnemyIncomingDamage;
            base.OnDamage(obj);
        }
    }

    protected override void OnDeath(DeathEvent obj)
    {
        base.OnDeath(obj);

        var killer = obj.Killer;
        if (killer != null && killer.TryGetComponentInParent(out Player player))
        {
            IncrementCogsKilled(player.gameObject);
        }
    }

    private bool IsFriendly(GameObject source)
    {
        return source != null && source.GetComponentInParent<CogHealth>() != null;
    }

    /// <summary>
    /// Server stats are counted only on the server, and achievements only for the local player.
    /// </summary>
    public static void IncrementCogsKilled(GameObject player, int count = 1)
    {
        if (NetworkServer.active)
            RuntimeAssetCache<CommonStats>.Instance.CogsKilled.Increment(player.gameObject, count);

        if (player == Player.Local)
        {
            int cogsKilled = Achievements.CogsKilled.Increment(count);
            // AutoProgress gets the count before and after, e.g. 8 kills plus 3 passes 8 and 11,
            // crossing the goal of 10.
            Achievements.KillCogs10.AutoProgress(cogsKilled - count, cogsKilled, 10, 4);
            Achievements.KillCogs100.AutoProgress(cogsKilled - count, cogsKilled, 100, 25);
        }
    }
}
