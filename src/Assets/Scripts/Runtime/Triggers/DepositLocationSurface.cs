/*
 * Surface ore deposit that passes each yield change to its DepositVisuals and shows an optional
 * element while ore remains. On Awake it sets the network sync distance from its own serialized
 * value. It keeps a list of miner components that callers add and remove, and it takes its help
 * page and title from the ore item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

[SelectionBase]
public class DepositLocationSurface : DepositLocation, IHelpProvider
{
	public DepositVisuals Deposit => m_deposit;
	public float Radius => m_radius;
	public ListReader<MonoBehaviour> Miners => m_miners;

	[Validate("DepositLocationSurface children should have same layer as DepositLocationSurface")]
	protected bool HasCorrectLayers => gameObject.GetComponentsInChildren<Transform>(true).All(s => s.gameObject.layer == gameObject.layer);

	string IHelpProvider.HelpCommand => Ore.HelpPageId;
	string IHelpProvider.HelpTitle => Ore.Name;

	[NotNull]
	[SerializeField, Tooltip("The object which represents deposit with ore"), FormerlySerializedAs("m_prefabInstance")]
	private DepositVisuals m_deposit;
	[SerializeField, Tooltip("Aproximate radius of the deposit (when it's full)")]
	private float m_radius = 2.85f;
	[SerializeField, Tooltip("Element enabled when there's ore in the deposit")]
	private GameObject m_visualElement;
	[SerializeField, Tooltip("Distance at which is the deposit visible in multiplayer")]
	private float m_syncDistance = 220.0f;

	private List<MonoBehaviour> m_miners = new (0);

	protected override void Awake()
	{
		// base.Awake sets the yield to 0 and calls the overridden OnDepositChanged, so the visuals
		// start empty before the sync distance is replaced.
		base.Awake();
		SyncDistance = m_syncDistance;
	}

	protected override void OnDepositChanged()
	{
		// The base call runs first, so the dirty bits and DepositChanged fire before the visuals
		// update.
		base.OnDepositChanged();
		m_deposit.OnDepositChanged(this);
		if (m_visualElement != null)
		{
			m_visualElement.SetActive(Yield > 0);
		}
	}

	public void AddMiner(MonoBehaviour miner) => m_miners.Add(miner);
	public void RemoveMiner(MonoBehaviour miner) => m_miners.Remove(miner);
	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, m_radius);
	}
}
