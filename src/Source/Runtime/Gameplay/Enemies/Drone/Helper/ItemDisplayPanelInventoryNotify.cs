/*
 * Panel inventory that invokes a configurable UnityEvent after any Add or Remove that actually
 * changed its contents. The change is detected by comparing Version before and after the base
 * call, and the base result is passed back unchanged.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Raise event anytime inventory size changes.
/// </summary>
public class ItemDisplayPanelInventoryNotify : ItemDisplayPanelInventory
{
	[SerializeField]
	private UnityEvent m_event;

	public override int Add(GameObject context, ItemDefinition item, PropertySetReader stats, int amount, int hintSlotIndex)
	{
		int version = Version;
		return HasChanged(version, base.Add(context, item, stats, amount, hintSlotIndex));
	}

	public override int Remove(GameObject context, ItemDefinition item, int amountToRemove, int hintSlotIndex)
	{
		int version = Version;
		return HasChanged(version, base.Remove(context, item, amountToRemove, hintSlotIndex));
	}

	private int HasChanged(int originalVersion, int resultValue)
	{
		// A call that leaves Version unchanged, such as adding zero items, raises no event.
		if (Version != originalVersion)
		{
			m_event.Invoke();
		}
		return resultValue;
	}
}
