/*
 * Shows a train's upgrades as an inventory tab: five fixed part slots (core, engine, drill,
 * tracks, hull), a list of extra upgrade slots, and lock overlays for the core and for players who
 * are not crew. OnEnable and every Update call Refresh. Refresh finds the current TrainUpgrades
 * through components on the UI context and rebuilds the slots only when that object or its Version
 * changes. The panel reports itself as its own single IInventoryView, so the drag and click code
 * reads upgrade slots through the same interface as ordinary inventories.
 */
using System;
using Unity.Mathematics;
using UnityEngine;

public class InventoryShipUpgradePanelUi : InventoryTabUi, IInventoryView
{
	[SerializeField]
	private int m_minUpgradeSlots = 1;

	[NotNull]
	[SerializeField]
	private UiContext m_context;

	[NotNull]
	[SerializeField]
	private InventorySlotUi m_core;

	[NotNull]
	[SerializeField]
	private InventorySlotUi m_engine;

	[NotNull]
	[SerializeField]
	private InventorySlotUi m_drill;

	[NotNull]
	[SerializeField]
	private InventorySlotUi m_tracks;

	[NotNull]
	[SerializeField]
	private InventorySlotUi m_hull;

	[SerializeField]
	private ItemCollection<InventorySlotUiData> m_upgradeList;

	[NotNull]
	[SerializeField]
	private GameObject m_coreLock;

	[NotNull]
	[SerializeField]
	private GameObject[] m_crewLocks;

	private CargoConnector m_connector;

	private OnlineCargoConnector m_onlineConnector;

	private TrainRuntime m_runtime;

	private TrainCoreUiController m_coreUiController;

	private TrainUpgrades m_upgrades;

	/// <summary>
	/// -1 marks the content as stale. UpdateUpgrades resets it whenever the upgrades object
	/// changes, so the next Refresh comparison fails and the slots are rebuilt.
	/// </summary>
	private int m_upgradesVersion = -1;

	public override InventoryTabKind TabKind => InventoryTabKind.Upgrades;

	public override bool IsAvailable
	{
		get
		{
			// Reading availability also refreshes m_upgrades and can mark the content stale.
			UpdateUpgrades();
			return m_upgrades != null;
		}
	}

	public override int InventoryCount => 1;

	int IInventoryView.SlotCount
	{
		get
		{
			if (!(m_upgrades != null))
			{
				return 1;
			}
			// Counts one slot more than the stored upgrades, matching the trailing empty slot that
			// UpdateContent adds. With no upgrades it reports 1.
			return m_upgrades.Upgrades.Count + 1;
		}
	}

	InventoryBase IInventoryView.Inventory => m_upgrades;

	public TrainUpgrades Upgrades => m_upgrades;

	public override IInventoryView this[int inventoryIndex]
	{
		get
		{
			// InventoryCount is 1, so index 0 is the only valid index.
			if (inventoryIndex != 0)
			{
				return null;
			}
			return this;
		}
	}

	private void OnEnable()
	{
		Refresh();
	}

	public void Update()
	{
		Refresh();
	}

	private void Refresh()
	{
		UpdateUpgrades();
		// Missing upgrades count as version 0. After a switch to null, UpdateUpgrades has set -1,
		// so 0 still triggers a rebuild.
		int version = ((m_upgrades != null) ? m_upgrades.Version : 0);
		if (m_upgradesVersion != version)
		{
			m_upgradesVersion = version;
			UpdateContent();
		}
	}

	private void UpdateUpgrades()
	{
		TrainUpgrades upgrades = GetUpgrades();
		if (m_upgrades != upgrades)
		{
			m_upgrades = upgrades;
			m_upgradesVersion = -1;
		}
	}

	private TrainUpgrades GetUpgrades()
	{
		// Sources are tried in order: cargo connector, then online cargo connector, then core UI
		// controller. The first one that yields a runtime wins.
		if (m_context.Context.TryCacheComponentSafe(ref m_connector) && m_connector.Cargo.TryCacheComponentSafe(ref m_runtime))
		{
			return m_runtime.Upgrades;
		}
		if (m_context.Context.TryCacheComponentSafe(ref m_onlineConnector) && m_onlineConnector.OnlineCargo.TryCacheComponentSafe(ref m_runtime))
		{
			return m_runtime.Upgrades;
		}
		if (m_context.Context.TryCacheComponentSafe(ref m_coreUiController) && m_coreUiController.Runtime != null)
		{
			return m_coreUiController.Runtime.Upgrades;
		}
		return null;
	}

	private void UpdateContent()
	{
		SetUpgrade(m_core, (m_upgrades != null) ? m_upgrades.Core : null);
		SetUpgrade(m_engine, (m_upgrades != null) ? m_upgrades.Engine : null);
		SetUpgrade(m_drill, (m_upgrades != null) ? m_upgrades.Drill : null);
		SetUpgrade(m_tracks, (m_upgrades != null) ? m_upgrades.Tracks : null);
		SetUpgrade(m_hull, (m_upgrades != null) ? m_upgrades.Hull : null);
		using (m_upgradeList.Clear())
		{
			ListReader<ItemDefinition> upgradeList = (m_upgrades != null) ? m_upgrades.Upgrades : ListReader<ItemDefinition>.Empty;
			// Keeps one empty slot after the stored upgrades, but never fewer than
			// m_minUpgradeSlots. With a minimum of 1 and 3 upgrades, max(1, 4) gives 4 slots. With
			// no upgrades it gives 1.
			m_upgradeList.AddItemDefinitions(this, math.max(m_minUpgradeSlots, upgradeList.Count + 1), upgradeList);
		}
		// With no upgrades the player counts as crew, so the crew locks hide.
		bool isCrew = m_upgrades == null || m_upgrades.Crew.IsCrew(Player.Local);
		m_coreLock.SetActive(IsCoreLocked(m_runtime, isCrew));
		foreach (GameObject crewLock in m_crewLocks)
		{
			crewLock.SetActive(!isCrew);
		}
	}

	private void SetUpgrade(InventorySlotUi slot, ItemDefinition upgrade, int count = 1)
	{
		// A null definition or a non-positive count yields an empty item.
		InventoryItem item = ((!(upgrade != null) || count <= 0) ? default(InventoryItem) : new InventoryItem(upgrade, count));
		// Fixed part slots carry slot index -1 rather than a list position.
		InventorySlotUiData data = new InventorySlotUiData(this, -1, item);
		slot.SetData(in data);
	}

	private bool IsCoreLocked(TrainRuntime runtime, bool isCrew)
	{
		// The core is locked when there is no runtime or no upgrades, or when the train is neither
		// claimable nor crewed by this player. A claimable train is unlocked even for a player who
		// is not crew.
		if (runtime == null || runtime.Upgrades == null || (!runtime.IsClaimable && !isCrew))
		{
			return true;
		}
		return false;
	}

	bool IInventoryView.TryGetSlot(int slotIndex, out InventoryItem slot)
	{
		// Each listed upgrade is reported as a single item. The result is true only when the
		// position holds a definition.
		InventoryItem inventoryItem = ((!(m_upgrades != null)) ? default(InventoryItem) : new InventoryItem(m_upgrades.Upgrades.At(slotIndex), 1));
		slot = inventoryItem;
		return slot.Item != null;
	}
}
