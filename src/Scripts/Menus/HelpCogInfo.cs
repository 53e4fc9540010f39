using TMPro;
using UnityEngine;

/// <summary>
/// Component for cog info in help
/// </summary>
public class HelpCogInfo : MonoBehaviour
{
	/// <summary>
	/// Cog prefab
	/// </summary>
	[SerializeField, NotNull]
	private GameObject m_cogPrefab = null!;

	/// <summary>
	/// Cog's health
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_health;

	/// <summary>
	/// Cog's gun max range
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_maximumRange;

	/// <summary>
	/// Cog's gun damage
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_damage;

	/// <summary>
	/// Cog's gun rate of fire
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_rateOfFire;

	/// <summary>
	/// Cog's gun spread
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_spread;

	/// <summary>
	/// Cog's view distance
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_viewDistance;

	/// <summary>
	/// Cog's view angle
	/// </summary>
	[SerializeField]
	private TextMeshProUGUI m_viewAngle;

	/// <summary>
	/// Name of variable that is the view distance of the cog
	/// </summary>
	[SerializeField, NotNull]
	private string m_viewDistanceParameter = "ViewDistance";
	
	/// <summary>
	/// Name of variable that is the view angle of the cog
	/// </summary>
	[SerializeField, NotNull]
	private string m_viewAngleParameter = "ViewAngle";
	
	/// <summary>
	/// Read from the prefab asset, not a spawned instance, so this shows the prefab's configured
	/// values.
	/// </summary>
	private BrainComponent m_brain;
	private CogHealth m_cogHealth;
	private WeaponReloader m_gun;
	
	/// <summary>
	/// On awake
	/// </summary>
	private void Awake()
	{
		// Cached once at runtime. SetData reloads them only outside play mode.
		LoadComponents();
	}

	/// <summary>
	/// On enable
	/// </summary>
	private void OnEnable()
	{
		// Refreshed on every enable.
		SetData();
	}

	/// <summary>
	/// Load all needed components
	/// </summary>
	private void LoadComponents()
	{
		m_brain = m_cogPrefab.GetComponent<BrainComponent>();
		m_cogHealth = m_cogPrefab.GetComponent<CogHealth>();
		// includeInactive is true, so a gun on an inactive child is still found.
		m_gun = m_cogPrefab.GetComponentInChildren<WeaponReloader>(true);
	}

	/// <summary>
	/// Display cog info
	/// </summary>
	private void SetData()
	{
		// In edit mode Awake may not have run for the preview button, so the cached components
		// could be missing or stale.
		if (!Application.isPlaying)
		{
			LoadComponents();
		}
		
		// Every text field is optional, and unassigned ones are skipped.
		if (m_cogHealth != null && m_health != null)
		{
			m_health.SetTextValue(m_cogHealth.MaxHP);
		}

		if (m_gun != null)
		{
			if (m_maximumRange != null)
			{
				m_maximumRange.SetStatFormat(RuntimeAssetCache<DynamicStats>.Instance.Range, m_gun.LoadedAmmo.Range);
			}
	
			if (m_damage != null)
			{
				m_damage.SetStatFormat(RuntimeAssetCache<DynamicStats>.Instance.Damage, m_gun.LoadedAmmo.Damage);
			}

			if (m_rateOfFire != null)
			{
				// One decimal place, so 3.14 shows as "3.1".
				m_rateOfFire.SetTextFormat("{0:0.0}", m_gun.LoadedAmmo.RateOfFire);
			}
			
			if (m_spread != null)
			{
				m_spread.SetStatFormat(RuntimeAssetCache<DynamicStats>.Instance.Spread, m_gun.LoadedAmmo.Spread);
			}
		}

		if (m_brain != null)
		{
			if (m_viewDistance != null)
			{
				// A brain asset without this variable shows 0.
				float range = m_brain.BrainAsset.TryGetVariable(m_viewDistanceParameter, out float distance)
					? distance
					: 0f;
				m_viewDistance.SetStatFormat(RuntimeAssetCache<DynamicStats>.Instance.Range, range);
			}
			
			if (m_viewAngle != null)
			{
				float angle = m_brain.BrainAsset.TryGetVariable(m_viewAngleParameter, out float angleKey)
					? angleKey
					: 0f;
				// Formatted with the Spread stat, the same as the gun spread.
				m_viewAngle.SetStatFormat(RuntimeAssetCache<DynamicStats>.Instance.Spread, angle);
			}
		}
	}

	/// <summary>
	/// Refresh texts in editor
	/// </summary>
	[Button]
	private void Editor_TestPreview()
	{
		SetData();
	}
}
