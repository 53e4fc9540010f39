/*
 * Counts down from Delay after each enable and, when the countdown crosses zero, hits the
 * projectile at its own position facing backwards. Trigger shortens the countdown to a short
 * random time.
 */
using UnityEngine;

/// <summary> Triggers a projectile if it's alive after a period of time. Allows random delay. </summary>
public class ProjectileTriggerTimer : MonoBehaviour, IPersistentBehaviour<DataProjectileTriggerTimer>, IPersistentSaveCondition
{
    [NotNull, SerializeField] private Projectile m_projectile;
    [SerializeField] private float m_delay = 3;
    private float m_remainingTime;

    public Projectile Projectile => m_projectile;
    public float Delay
    {
        get => m_delay;
        set => m_delay = value;
    }

    public float RemainingTime
    {
        get => m_remainingTime;
        set => m_remainingTime = value;
    }

    private void OnEnable()
    {
        m_remainingTime = m_delay;
    }

    private void Update()
    {
        // A remaining time of zero or less is idle, so a Delay of 0 never fires by itself.
        if (m_remainingTime > 0)
        {
            if ((m_remainingTime -= Time.deltaTime) <= 0)
            {
                m_projectile.OnHit(new Contact(transform.position, -transform.forward));
            }
        }
    }

    public void Trigger(float randomizeTime = 0.0f) //! Must be positive
    {
        // The 0.001 keeps the time above zero so Update still counts it down and fires;
        // randomizeTime 0.5 with Random.value 0.4 gives 0.201 s.
        m_remainingTime = Random.value * randomizeTime + 0.001f;
    }


    bool IPersistentSaveCondition.ShouldSave() => m_projectile.IsLive;

    void IPersistentBehaviourBase<DataProjectileTriggerTimer>.Save(DataProjectileTriggerTimer data)
    {
        data.RemainingTime = m_remainingTime;
    }
    
    void IPersistentBehaviour<DataProjectileTriggerTimer>.Load(DataProjectileTriggerTimer data)
    {
        // Setting m_delay too means an OnEnable after loading restarts from the saved time rather
        // than the full delay.
        m_delay = data.RemainingTime;
        m_remainingTime = data.RemainingTime;
    }
}
