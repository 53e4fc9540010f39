/*
 * Base for components that alter damage in place before Health applies it; Health calls only the
 * filters in its list.
 */
using UnityEngine.Networking;

public abstract class HealthFilter : NetworkBehaviour
{
    public abstract void OnDamage(ref DamageEvent damage);

    [Validate("Filter is not attached to health component")]
    protected bool IsAttached => TryGetComponent<Health>(out var health) && health.Filters.Contains(this);
}
