/*
 * Adds an "EnergyLow" HUD notification and fires the Notification event when the train's stored
 * energy fraction is below ThresholdEnergyLevel while production is below nominal consumption.
 * Repeats are rate-limited to once per Interval seconds. Because m_lastNotification starts at 0,
 * the first notification cannot fire until Time.time exceeds Interval.
 */
using UnityEngine;

public class LowEnergyNotification : MonoBehaviour
{
    public float ThresholdEnergyLevel = 0.1f;
    public float Interval = 20f;
    public UnityEngine.Events.UnityEvent Notification = new UnityEngine.Events.UnityEvent();

    TrainRuntime m_runtime;
    float m_lastNotification;

    /// <summary>
    /// Fraction of maximum energy; for example, 5 of 100 gives 0.05, which is below the default 0.1
    /// threshold.
    /// </summary>
    public float EnergyLevel => m_runtime.Energy / m_runtime.MaxEnergy;
    public float EnergyBalance => m_runtime.EnergyProduction - m_runtime.EnergyConsumptionNominal;

    void Awake()
    {
        m_runtime = GetComponentInParent<TrainRuntime>();
    }

    void Update()
    {
        if
        (
            EnergyLevel < ThresholdEnergyLevel &&
            EnergyBalance < 0f &&
            Time.time > m_lastNotification + Interval
        )
        {
            m_lastNotification = Time.time;
            HudNotifications.Add("EnergyLow");
            Notification.Invoke();
        }
    }
}
