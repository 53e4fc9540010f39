/*
 * Each frame the hull temperature moves toward the environment temperature at the hull's flow rate
 * per second, or 1 without a hull. On the server, when it is above the hull's rating, heat damage
 * proportional to the excess goes to every exterior module. A change to the environment marks the
 * object dirty, so both values are sent and clients overwrite their own. Only the current
 * temperature is saved and loaded.
 */
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Hull temperature of a drillship: it moves towards the temperature of the environment (set by <see cref="TrainTravel"/>)
/// at the hull's temperature flow; above the hull's temperature (the redline) the exterior modules take heat damage.
/// </summary>
public class DrillshipTemperature : NetworkBehaviour, IPersistentBehaviour<DataTrainTemperature>
{
    [NotNull, SerializeField]
    private TrainUpgrades m_upgrades;

    [NotNull, SerializeField]
    private Drillship m_drillship;

    [SerializeField, Tooltip("Temperature of the hull and of its environment at start")]
    private float m_initialTemperature = 20f;

    private float m_temperature;
    private float m_environmentTemperature;

    [Display]
    public float Temperature => m_temperature;

    [Display]
    public float EnvironmentTemperature
    {
        get => m_environmentTemperature;
        set
        {
            if (m_environmentTemperature != value)
            {
                m_environmentTemperature = value;
                // Marks all dirty bits, and only on a real change, which avoids needless sends.
                SetDirtyBit(uint.MaxValue);
            }
        }
    }

    /// <summary>Temperature up to which the hull protects the drillship.</summary>
    public float Redline => m_upgrades.Hull != null ? m_upgrades.Hull.Temperature : float.PositiveInfinity;

    private void Awake()
    {
        // Both values start equal so nothing drifts at start; a later Load replaces only the
        // temperature.
        m_temperature = m_environmentTemperature = m_initialTemperature;
    }

    private void Update()
    {
        var hull = m_upgrades.Hull;
        // MoveTowards never overshoots: at 20, with an environment of 80, a flow of 2 and a delta
        // time of 0.5, the temperature becomes 21.
        m_temperature = Mathf.MoveTowards(m_temperature, m_environmentTemperature, (hull != null ? hull.TemperatureFlow : 1f) * Time.deltaTime);

        // Example: at 110 with a hull rating of 100, 0.5 damage per degree and a delta time of
        // 0.02, each exterior module takes 0.1 this frame.
        if (NetworkServer.active && hull != null && m_temperature > hull.Temperature && m_drillship.IsDestructible())
            DamageHull((m_temperature - hull.Temperature) * hull.DamagePerDegree * Time.deltaTime);
    }

    private void DamageHull(float damage)
    {
        foreach (GridModule module in m_drillship.GetModules())
        {
            // Every exterior module gets the same amount at its world center, pointing up, with
            // the drillship as the source.
            if (!module.IsInteriorModule)
                module.gameObject.Raise(new DamageEvent(damage, DamageType.Heat, module.WorldCenter, Vector3.up, gameObject, null));
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // The write order must match OnDeserialize; initialState is ignored and true is always
        // returned.
        writer.WriteFloat(m_temperature);
        writer.WriteFloat(m_environmentTemperature);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_temperature = reader.ReadSingle();
        m_environmentTemperature = reader.ReadSingle();
    }

    void IPersistentBehaviourBase<DataTrainTemperature>.Save(DataTrainTemperature data)
    {
        data.CurrentTemperature = m_temperature;
    }

    void IPersistentBehaviour<DataTrainTemperature>.Load(DataTrainTemperature data)
    {
        // The environment temperature is not restored, so it keeps its current value.
        m_temperature = data.CurrentTemperature;
    }
}
