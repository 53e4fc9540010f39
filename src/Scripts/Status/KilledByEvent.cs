/*
 * Raises m_killed with the killer when a death's damage type is in the mask, which starts with all
 * bits set. If a killer tag is set, the killer must also carry that tag.
 */
using UnityEngine;
using UnityEngine.Events;

public class KilledByEvent : EventHandlerBehaviour<DeathEvent>
{
    [SerializeField] private EnumMask<DamageType> m_damageTypes = new EnumMask<DamageType>(0xffffffff);
    [SerializeField] private string m_killerTag = string.Empty;
    [SerializeField, Tooltip("Is called when DeathEvent happens. Beware that the GameObject parameter can be null")] 
    private UnityEvent<GameObject> m_killed;

    protected override void OnEvent(DeathEvent args)
    {
        if (m_damageTypes.IsSet(args.DamageType))
        {
            // An empty tag accepts any killer, including null. A set tag rejects a null killer.
            if (string.IsNullOrEmpty(m_killerTag) || args.Killer != null && args.Killer.CompareTag(m_killerTag))
            {
                m_killed.Invoke(args.Killer);
            }
        }
    }
}
