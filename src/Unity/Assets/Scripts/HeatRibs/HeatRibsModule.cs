/*
 * A heat ribs module registers itself with the HeatRibsSystem above it while it is enabled. It
 * toggles an optional object when powered and reports its energy output as an energy production
 * stat.
 */
using UnityEngine;

public class HeatRibsModule : MonoBehaviour, IStatsProvider
{
	[SerializeField]
	[Tooltip("The object that will be activated and deativated by the heat ribs module")]
	private Object m_activatedObject;

	[SerializeField]
	[Tooltip("How much energy the module produces when powered up")]
	private float m_energyOutput;

	private HeatRibsSystem m_system;

	public float EnergyOutput
	{
		get
		{
			return m_energyOutput;
		}
		set
		{
			m_energyOutput = value;
		}
	}

	private void Awake()
	{
		m_system = GetComponentInParent<HeatRibsSystem>();
	}

	/// <summary>
	/// Awake runs before OnEnable, so the parent system has already been looked up when the module
	/// registers.
	/// </summary>
	private void OnEnable()
	{
		m_system.RegisterHeatRibs(this);
	}

	private void OnDisable()
	{
		m_system.UnregisterHeatRibs(this);
	}

	public void SetPowered(bool powered)
	{
		if (m_activatedObject != null)
		{
			m_activatedObject.SetActive(powered);
		}
	}

	void IStatsProvider.GetStats(PropertySet result)
	{
		result.Set(RuntimeAssetCache<DynamicStats>.Instance.EnergyProduction, m_energyOutput);
	}
}
