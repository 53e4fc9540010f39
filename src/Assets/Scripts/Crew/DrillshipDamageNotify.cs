using UnityEngine;

/// <summary>
///  Notify the user that the drillship is under attack if they are currently alive and a crew member.
/// </summary>
[RequireComponent(typeof(TrainCrew))]
public class DrillshipDamageNotify : MonoBehaviour
{
    [Tooltip("Minimum time between warnings"), SerializeField]
    private float m_interval = 15f;

    [SerializeField]
    private AudioSource m_audio;

    [NotNull]
    [SerializeField]
    private GameObjectEvents m_events;

    [SerializeField]
    private string m_startNodePrefix = "CellNode_1";

    private TrainCrew m_crew;

    private float m_lastWarningTime = -float.MaxValue;
    private bool m_notifyOnDespawn;

    private EventSubscriber<HealthChangedEvent> m_healthChanged;
    private EventSubscriber<DeathEvent> m_death;

    private void Awake()
    {
        m_crew = GetComponent<TrainCrew>();
        m_healthChanged.Init(m_events, OnHealthChanged);
        m_death.Init(m_events, OnDeath);
    }

    private void OnEnable()
    {
        m_healthChanged.Subscribe();
        m_death.Subscribe();
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
        m_healthChanged.Unsubscribe();

        // Ship destroyed in front of a dead-end
        NotifyDeadEnd();
    }

    private void OnDeath(DeathEvent eventArgs)
    {
        // Train death start the notify
        m_notifyOnDespawn = m_crew.IsCrew(Player.Local) && TryGetComponent<Train>(out var train) && (IsDeadEnd(train.Location) );
    }

    private bool IsDeadEnd(LandingSite site)
    {
        // Not exhaustive but should be enough -> test on name prefix
        return site == null || !site.Node.gameObject.name.StartsWith(m_startNodePrefix);
    }

    /// <summary>
    /// Bring up a menu if the local player is in the train
    /// </summary>
    private void NotifyDeadEnd()
    {

        if (m_notifyOnDespawn)
        {
            if (Player.Local.TryGetComponentSafe(out Health health) && health.Level > 0
                && !PriorityWindowManager.Instance.IsActive)
            {
                if (gameObject.scene.isLoaded)
                {
                    GameWindowManager.Instance.CloseAll();
                    PriorityWindowManager.Instance.Open("DeadEnd");
                }
            }
        }
    }

    private void OnHealthChanged(HealthChangedEvent obj)
    {
        if (obj.ChangeHP < 0f && Time.time > m_lastWarningTime + m_interval && m_crew.IsCrew(Player.Local))
        {
            m_lastWarningTime = Time.time;
            HudNotifications.Add("DrillshipUnderAttack");

            if (m_audio != null)
            {
                m_audio.Play();
            }
        }
    }
}
