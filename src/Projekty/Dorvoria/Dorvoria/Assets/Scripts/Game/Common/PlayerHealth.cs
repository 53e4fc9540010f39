/*
 * Player health that scales incoming damage by dev and game settings before base handling, and
 * logs the killer on death.
 */
using UnityEngine;

public class PlayerHealth : Health
{
    /// <inheritdoc />
    protected override void OnDamage(DamageEvent obj)
    {
        // Infinite health swaps the damage for a tiny nonzero value, which the multiplier below
        // still scales.
        if(DevSettings.Instance.InfiniteHealth)
            obj.Damage = 0.00001f;

        obj.Damage *= GameSettings.Current.PlayerIncomingDamage;

        base.OnDamage(obj);
    }

    /// <inheritdoc />
    protected override void OnDeath(DeathEvent obj)
    {
        if(isActiveAndEnabled)
            Debug.Log($"Player killed by {obj.KillerName}", obj.Killer);
        base.OnDeath(obj);
    }
}
