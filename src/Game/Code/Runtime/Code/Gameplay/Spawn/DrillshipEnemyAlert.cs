/*
 * Turns damage events on this object into enemy alerts at the hit point with radius m_maxDistance,
 * but only when the event yields a Target on a player team.
 */
using UnityEngine.Networking;
using UnityEngine;

public class DrillshipEnemyAlert : EventHandlerBehaviour<DamageEvent>
{
    [SerializeField]
    [Tooltip("Max alert distance")]
    private float m_maxDistance = 100;

    [SerializeField]
    [Tooltip("Alert non-crew as well")]
    private bool m_alertEveryone;

    private TrainCrew m_crew;

    protected override void Awake()
    {
        base.Awake();
        // When there is no TrainCrew, OnEvent always takes the general alert path.
        m_crew = gameObject.TryGetComponentSafe<TrainCrew>();
    }

    protected override void OnEnable()
    {
        // The base enable and disable calls run only while a network server is active, and are
        // skipped on a pure client.
        if (NetworkServer.active)
            base.OnEnable();
    }

    protected override void OnDisable()
    {
        if (NetworkServer.active)
            base.OnDisable();
    }

    protected override void OnEvent(DamageEvent args)
    {
        if (args.TryGetTarget(out Target enemy) && enemy.Team.IsPlayer())
        {
            if (m_alertEveryone || m_crew == null)
            {
                EnemyAlerts.AddAlert(args.HitPoint, m_maxDistance, enemy);
            }
            else
            {
                AlertCrew(args.HitPoint, enemy);
            }
        }
    }
    
    private void AlertCrew(Vector3 hitPoint, Target enemy)
    {
        EnemyAlerts.AddAlert(hitPoint, m_maxDistance, enemy);
    }
}
