/*
 * Keeps a drill model on a wagon in step with the drill upgrade of the train that owns the wagon.
 * Awake looks up the Train above the segment and binds the upgrade-change handler. OnEnable
 * subscribes and applies the current drill, and OnDisable unsubscribes. SetDrill takes the prefab
 * at m_prefabIndex from the drill item, replaces the instance in the container, and falls back to
 * the default instance when there is no prefab. DrillChanged is raised only after an actual swap.
 */
using System;
using UnityEngine;

public class DrillUpgrade : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private Wagon m_segment;

	[NotNull]
	[SerializeField]
	[Tooltip("Container where drill is spawned")]
	private GameObject m_container;

	[NotNull]
	[SerializeField]
	[Tooltip("Default drill, hidden when different drill is used")]
	private GameObject m_defaultInstance;

	[SerializeField]
	[Tooltip("Current drill prefab")]
	private GameObject m_currentPrefab;

	[NotNull]
	[SerializeField]
	[Tooltip("Current drill instance")]
	private GameObject m_currentInstance;

	[SerializeField]
	[Tooltip("Prefab index in DrillPrefabs, zero is drill, one is front wheel, two is back wheel, other can be used as well")]
	private int m_prefabIndex;

	private Train m_train;

	private EventSubscriber<TrainUpgradesChanged> m_upgradesChanged;

	[Validate("Container must be in child hierarchy of DrillUpgrade component")]
	protected bool ValidateContainer => m_container.transform.IsChildOf(base.transform);

	public Train Train => m_train;

	public Wagon Segment => m_segment;

	public GameObject CurrentDrill => m_currentInstance;

	public event Action DrillChanged;

	private void Awake()
	{
		m_train = m_segment.GetComponentInParent<Train>();
		if (m_train != null)
		{
			// The handler is bound only when a Train is found. The enable and disable steps check
			// the same condition, so a segment without a Train keeps its serialized instance.
			m_upgradesChanged.Init(m_train.Upgrades.Events, OnUpgradeChanged);
		}
	}

	private void OnEnable()
	{
		if (m_train != null)
		{
			m_upgradesChanged.Subscribe(0);
			// No events arrive while the component is disabled, so the drill is applied again on
			// each enable to catch upgrades made in the meantime.
			SetDrill(m_train.Upgrades.Drill);
		}
	}

	private void OnDisable()
	{
		if (m_train != null)
		{
			m_upgradesChanged.Unsubscribe();
		}
	}

	private void OnUpgradeChanged(TrainUpgradesChanged eventArgs)
	{
		SetDrill(m_train.Upgrades.Drill);
	}

	private void SetDrill(TrainDrillItemDefinition drillItem)
	{
		// A missing drill item gives a null prefab, and a null prefab selects the default instance
		// below.
		GameObject gameObject = ((drillItem != null) ? drillItem.DrillPrefabs.At(m_prefabIndex) : null);
		// When the default instance is showing, m_currentPrefab is null, so another null result
		// returns here without a rebuild or an event.
		if (gameObject == m_currentPrefab)
		{
			return;
		}
		if (m_currentInstance != null)
		{
			// The default instance is only hidden, because it is reused whenever no prefab
			// applies. Spawned instances are destroyed instead.
			if (m_currentInstance == m_defaultInstance)
			{
				m_currentInstance.SetActive(value: false);
			}
			else
			{
				m_currentInstance.DestroyAuto();
			}
			m_currentInstance = null;
		}
		if (gameObject != null)
		{
			m_currentInstance = EditorUtils.Instantiate(gameObject, m_container.transform);
			m_currentPrefab = gameObject;
		}
		else
		{
			m_currentInstance = m_defaultInstance;
			m_currentInstance.SetActive(value: true);
			m_currentPrefab = null;
		}
		// Listeners such as DrillUpgradePaint read CurrentDrill again at this point.
		this.DrillChanged?.Invoke();
	}

	public void Editor_UpdateDrillPrefab()
	{
	}
}
