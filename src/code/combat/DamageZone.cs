/*
 * Damages targets for as long as they stay inside trigger zones, and runs only while a network
 * server is active. A zone hands each entering damageable target to a processor component on that
 * target, creating the processor if needed, and removes itself from it on exit. Each frame the
 * processor drops destroyed or disabled zones and sorts the rest by damage type, then by
 * descending damage per second. It then raises one damage event per damage type, using the
 * strongest zone of that type. The processor disables itself once its list is empty, and the next
 * entry re-enables it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class DamageZone : MonoBehaviour
{
    [SerializeField, Tooltip("Amount of damage per second")]
    private float m_damagePerSecond = 100.0f;

    [SerializeField, Tooltip("Type of damage")]
    private DamageType m_damageType;

    [SerializeField, Tooltip("Objects in which layers should be damaged.")]
    private LayerMask m_layerMask = Layers.MaskPhysicalObject;

    public float DamagePerSecond => m_damagePerSecond;

    public DamageType DamageType => m_damageType;

    public LayerMask LayerMask => m_layerMask;

    private void OnTriggerEnter(Collider other)
    {
        if (!NetworkServer.active) return;

        if (other.isTrigger) return;

        // Check if object's layer is in LayerMask
        if (!m_layerMask.Contains(other.gameObject.layer)) return;

        var hit = other.gameObject.GetComponentInParent<IHitTarget>() as Component;
        if (hit != null)
        {
            // The processor sits on the object holding IHitTarget, so OnTriggerExit can find it
            // again by searching parents from any collider of that target.
            hit.gameObject.GetOrAddComponent<DamageZoneProcessor>().OnEnter(this);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!NetworkServer.active) return;

        if (other.isTrigger) return;

        if (!m_layerMask.Contains(other.gameObject.layer)) return;

        if (other.gameObject.TryGetComponentInParent(out DamageZoneProcessor damageZone))
        {
            damageZone.OnLeave(this);
        }
    }
}

public class DamageZoneProcessor : MonoBehaviour, IComparer<DamageZone>
{
    private EventInstance<DamageEvent> m_damageEvent;
    private List<DamageZone> m_activeZones = new List<DamageZone>(4);

    [Display]
    public ListReader<DamageZone> ActiveZones => m_activeZones;

    private void Awake()
    {
        m_damageEvent = gameObject.GetEvent<DamageEvent>();
    }

    private void Update()
    {
        if (NetworkServer.active)
        {
            // Zones destroyed or disabled while a target is inside never fire OnTriggerExit, so
            // they are pruned here instead.
            m_activeZones.RemoveAll(s => s == null || !s.isActiveAndEnabled);
            m_activeZones.Sort(this);

            ApplyDamage(Time.deltaTime);
        }

        if (m_activeZones.Count == 0)
        {
            enabled = false;
        }
    }

    public void OnEnter(DamageZone damageZone)
    {
        // One entry per entering collider; duplicates of a zone are applied once per damage type
        m_activeZones.Add(damageZone);
        enabled = true;
    }

    public void OnLeave(DamageZone damageZone)
    {
        m_activeZones.Remove(damageZone);
    }

    private void ApplyDamage(float deltaTime)
    {
        // The -1 cast is a starting value that no zone has been compared to yet. Because the list
        // is sorted, the first zone of each type has the highest rate. For example, Fire 50, Fire
        // 20 and Explosive 10 with a deltaTime of 0.02 raise one Fire event of 1.0 and one
        // Explosive event of 0.2.
        var lastDamageType = (DamageType)(-1);
        foreach (var zone in m_activeZones)
        {
            if (zone.DamageType != lastDamageType)
            {
                lastDamageType = zone.DamageType;

                // The hit point is the target's own position, and the direction is its backward
                // vector, because zone damage has no real impact point.
                var data = new DamageEvent(zone.DamagePerSecond * deltaTime, zone.DamageType, 
                    transform.position, -transform.forward, zone.gameObject);
                m_damageEvent.Raise(ref data);
            }
        }
    }

    int IComparer<DamageZone>.Compare(DamageZone x, DamageZone y)
    {
        var imp = x.DamageType.CompareTo(y.DamageType);
        if (imp == 0)
        {
            // The arguments are reversed so that higher damage per second sorts first within a
            // type.
            return y.DamagePerSecond.CompareTo(x.DamagePerSecond);
        }

        return imp;
    }
}
