/*
 * Health whose damage handling skips the alive check, so damage still runs the filters and
 * SetHealthLevel when the level is already 0.
 */
using UnityEngine.Networking;

public class HealthWithRevive : Health
{
    protected override void OnDamage(DamageEvent obj)
    {
        if (NetworkServer.active)
        {
            foreach (HealthFilter filter in Filters)
                filter.OnDamage(ref obj);

            if (obj.Damage != 0)
                SetHealthLevel(Level - obj.Damage / MaxHP, obj.Tool != null ? obj.Tool.gameObject : obj.Source, obj.DamageType);
        }
    }
}
