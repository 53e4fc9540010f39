/*
 * Counts down an AI drillship's mission time each frame and, once the time left drops below the
 * brain's CallCrewDuration, tells the brain to leave and despawn.
 */
using Reactor;
using UnityEngine;

public class DrillshipMissionInfo : MonoBehaviour, IPersistentBehaviour<DataMissionInfo>
{
    private const float MaximumTime = 300f;

    private CogDrillshipBrain m_brain;
    private float m_remainingTime;

    [Display(Editable = false)]
    public float RemainingTime
    {
        get => m_remainingTime;
        set => m_remainingTime = value;
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init() => PersistentContext.RegisterDynamicComponent<DataMissionInfo, DrillshipMissionInfo>();

    private void Awake()
    {
        this.TryGetComponent(out m_brain);
    }

    private void Update()
    {
        // Removes only this component, not the object, when there is no brain or the ship is not
        // AI-owned, which ends the countdown.
        if (m_brain == null || !m_brain.IsAiOwned)
        {
            Destroy(this);
            return;
        }

        // Time is scaled by the dev multiplier, so a multiplier of 2 burns 2 seconds of mission
        // time per real second.
        m_remainingTime -= Time.deltaTime * DevSettings.Instance.IslandTimeMultiplier;
        if (m_remainingTime < m_brain.CallCrewDuration)
            m_brain.LeaveAndDespawn();
    }

    [Button(displayMode: ButtonDisplayMode.Edit)]
    public void Expire()
    {
        m_remainingTime = 0;
    }

    [Button(displayMode: ButtonDisplayMode.Edit)]
    public void Shorten()
    {
        m_remainingTime = 80;
    }

    void IPersistentBehaviourBase<DataMissionInfo>.Save(DataMissionInfo data)
    {
        data.RemainingMissionTime = m_remainingTime;
    }

    void IPersistentBehaviour<DataMissionInfo>.Load(DataMissionInfo data)
    {
        // Loaded time is capped at MaximumTime; a saved 500 comes back as 300.
        m_remainingTime = Mathf.Min(MaximumTime, data.RemainingMissionTime);
    }
}
