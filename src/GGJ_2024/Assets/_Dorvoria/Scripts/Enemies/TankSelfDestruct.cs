/*
 * Kills the tank a set time after SelfDestruct by setting its health to zero, and saves the
 * countdown start so that a loaded game waits only for the time that remains.
 */
using UnityEngine;

public class TankSelfDestruct : MonoBehaviour, IPersistentBehaviour<DataTankSelfDestruct>, IPersistentSaveCondition
{
    [SerializeField, NotNull] private Health m_health = default;
    [SerializeField, UnityEngine.Tooltip("Time before self-destruction in seconds")] private float m_time = 300;

    private GameTime m_countdownStartTime = GameTime.MinValue;
    
    #region Public functions
    public void SelfDestruct()
    {
	    m_countdownStartTime = GameTime.Now;
	    this.OnUpdate(m_time, s => s.Die());
    }
    #endregion

    #region Private functions
    private void Die()
    {
	    if (m_health.isActiveAndEnabled)
	    {
		    m_health.SetHealthLevel(0, null, DamageType.Physical);
	    } 
    }
    #endregion

    #region Interface implementations

    public void Load(DataTankSelfDestruct data)
    {
	    m_countdownStartTime = data.StartTime;
	    // The remaining delay is the full time minus the time already elapsed, e.g. 300 - 120 =
	    // 180 seconds.
	    this.OnUpdate(m_time - (GameTime.Now.Value - m_countdownStartTime.Value), s => s.Die());
    }

    public void Save(DataTankSelfDestruct data)
    {
	    data.StartTime = m_countdownStartTime;
    }

    /// <summary>
    /// Saves only once a countdown has started, because until then the start time stays at
    /// GameTime.MinValue.
    /// </summary>
    public bool ShouldSave() => m_countdownStartTime.Value > GameTime.MinValue.Value;

    #endregion
}
