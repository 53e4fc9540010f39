/*
 * Extends the aggregate inventory with access rules and ordering by distance. Add, remove and
 * restack calls first sort the member inventories by squared distance to the calling object, so
 * the base call receives them in ascending distance order. The sort is skipped while the calling
 * object stays the same, and registering an inventory clears that cached object. ActiveUsers in
 * the access list allow transfers and also count as visibility; those in the visibility list only
 * grant visibility.
 */
using System.Collections.Generic;
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Aggregates multiple inventories, grants access based on ActiveUsers component.
/// </summary>
public class OnlineCargo : InventoryAggregate, IComparer<Inventory>
{
	private List<ActiveUsers> m_access = new List<ActiveUsers>();

	private List<ActiveUsers> m_visibility = new List<ActiveUsers>();

	/// <summary>
	/// The object the current order was computed for; null forces the next Sort to run.
	/// </summary>
	private GameObject m_currentSource;

	[Display(20)]
	public ListReader<ActiveUsers> Access => m_access;

	[Display(29)]
	public ListReader<ActiveUsers> Visibility => m_visibility;

	public void Register(ActiveUsers activeUsers, Inventory inventory)
	{
		Register(inventory);
		m_access.Add(activeUsers);
		// Cleared so the newly added inventory gets placed by distance on the next operation.
		m_currentSource = null;
	}

	public void Unregister(ActiveUsers activeUsers, Inventory inventory)
	{
		Unregister(inventory);
		m_access.Remove(activeUsers);
	}

	public void Register(ActiveUsers activeUsers, bool grantAccess)
	{
		if (grantAccess)
		{
			m_access.Add(activeUsers);
		}
		else
		{
			m_visibility.Add(activeUsers);
		}
	}

	/// <summary>
	/// Removes from both lists, since the caller does not say which one holds the entry.
	/// </summary>
	public void Unregister(ActiveUsers activeUsers)
	{
		m_access.Remove(activeUsers);
		m_visibility.Remove(activeUsers);
	}

	public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex = 0)
	{
		Sort(context);
		return base.Add(context, item, stats, amount, hintSlotIndex);
	}

	public override int AddIntoStacks(GameObject context, ItemDefinition item, PropertySetReader stats, int amount)
	{
		Sort(context);
		return base.AddIntoStacks(context, item, stats, amount);
	}

	public override bool AddBatch(GameObject context, InventoryUniqueList items, int amountMultiplier = 1)
	{
		Sort(context);
		return base.AddBatch(context, items, amountMultiplier);
	}

	public override int Remove(GameObject context, ItemDefinition item, PropertySetReader stats, int amountToRemove, int hintSlotIndex = 0)
	{
		Sort(context);
		return base.Remove(context, item, stats, amountToRemove, hintSlotIndex);
	}

	public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex = 0)
	{
		Sort(context);
		return base.Remove(context, item, amountToRemove, hintSlotIndex);
	}

	public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex, PropertySet resultStats)
	{
		Sort(context);
		return base.Remove(context, item, amountToRemove, hintSlotIndex, resultStats);
	}

	public override CooperativeResult ValidateTransfer(InventoryBase source, InventoryBase target, GameObject user)
	{
		// Transfer is decided by the user alone, whatever the source and target are.
		return HasAccess(user);
	}

	public bool HasAccess(GameObject user)
	{
		foreach (ActiveUsers item in m_access)
		{
			if (item.Contains(user))
			{
				return true;
			}
		}
		return false;
	}

	public bool HasVisibility(GameObject user)
	{
		foreach (ActiveUsers item in m_visibility)
		{
			if (item.Contains(user))
			{
				return true;
			}
		}
		// Access implies visibility.
		return HasAccess(user);
	}

	private void Sort(GameObject source)
	{
		// A null context sorts by this object's own position.
		if (source == null)
		{
			source = base.gameObject;
		}
		// Positions are not checked again, so the order stays as last computed until the source
		// object changes or an inventory is registered.
		if (m_currentSource != source)
		{
			m_currentSource = source;
			m_inventories.Sort(this);
		}
	}

	public override void Restack()
	{
		Sort(base.gameObject);
		base.Restack();
	}

	int IComparer<Inventory>.Compare(Inventory x, Inventory y)
	{
		// Squared distances give the same order as plain distances without a square root: 3 and 4
		// units compare as 9 and 16.
		float sqrDistanceX = Vector3.SqrMagnitude(m_currentSource.transform.position - x.transform.position);
		float sqrDistanceY = Vector3.SqrMagnitude(m_currentSource.transform.position - y.transform.position);
		return sqrDistanceX.CompareTo(sqrDistanceY);
	}
}
