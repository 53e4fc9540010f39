/*
 * Grants achievements to m_identity when damage-dealt events from m_events report a killing blow
 * on certain targets. The subscriber is initialised once in Awake and subscribed only while the
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.Networking;

public class EnemyKillAchievements : MonoBehaviour
{
    [SerializeField, NotNull] 
    private GameObjectEvents m_events;
    
    [SerializeField, NotNull] 
    private NetworkIdentity m_identity;

    private EventSubscriber<DamageDealtEvent> m_damageDealt;

    private void Awake()
    {
        m_damageDealt.Init(m_events, OnDamageDealt);
    }

    private void OnEnable()
    {
        m_damageDealt.Subscribe();
    }

    private void OnDisable()
    {
        m_damageDealt.Unsubscribe();
    }

    private void OnDamageDealt(DamageDealtEvent data)
    {
        // The checks run in order and at most one achievement is granted per event: a modifier
        // tagged TankCritical first, then a mining drone whose drone target's team is Cog, then a
        // SpiderSurface target.
        if (data.KillingBlow && data.Modifier != null && data.Modifier.gameObject.CompareTag(Tags.TankCritical))
        {
            Achievements.CriticalTankKill.SetCompleted(m_identity);
        }
        else if (data.KillingBlow && data.Target.TryGetComponent<MiningDrone>(out var drone) && drone.Drone.Target.Team != null && drone.Drone.Target.Team.TeamId == TeamId.Cog)
        {
            Achievements.EnemyMiningDroneKill.SetCompleted(m_identity);
        }
        else if (data.KillingBlow && data.Target.TryGetComponent<SpiderSurface>(out _))
        {
            Achievements.SpiderKill.SetCompleted(m_identity);
        }
    }
}
