/*
 * Implements the tab-level inventory actions of the UI: checks that decide whether actions are
 * available, bulk moves, restacking, clearing and single-slot transfers. Changes go through
 * InventoryControl. When a user object is given, MoveAll, Restack and Clear first pass
 * InventoryControl.ValidateCommand and skip inventories that fail it. When NetworkServer is not
 * active, transfers also write predicted items into the slot UI, so the panels show the expected
 * result right away. PredictTransfer is the shared routine that works out what moves where.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public static class InventoryUiUtils
{
	/// <summary>
	/// True as soon as one readable slot anywhere in source has positive space in any of target's
	/// inventories; null tabs give false.
	/// </summary>
	public static bool CanAddAny(InventoryTabUi source, InventoryTabUi target)
	{
		if (source == null || target == null)
		{
			return false;
		}
		if (source != null && target != null)
		{
			for (int i = 0; i < source.InventoryCount; i++)
			{
				IInventoryView inventory = source[i];
				for (int j = 0; j < inventory.SlotCount; j++)
				{
					if (!inventory.TryGetSlot(j, out var slot))
					{
						continue;
					}
					for (int k = 0; k < target.InventoryCount; k++)
					{
						if (target[k].Inventory.GetSpace(slot.Item, slot.Stats) > 0)
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	public static bool IsEmpty(InventoryTabUi tab)
	{
		if (tab != null)
		{
			for (int i = 0; i < tab.InventoryCount; i++)
			{
				IInventoryView inventory = tab[i];
				for (int j = 0; j < inventory.SlotCount; j++)
				{
					// A slot counts only with an item and a positive amount, and a null tab is
					// treated as empty.
					if (inventory.TryGetSlot(j, out var slot) && slot.Item != null && slot.Amount > 0)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	public static bool HasMoveableItems(IInventoryView inventory)
	{
		for (int i = 0; i < inventory.SlotCount; i++)
		{
			// Uses the backing inventory's total for that item and stats rather than the slot's
			// own amount.
			if (inventory.TryGetSlot(i, out var slot) && inventory.Inventory.GetAmount(slot.Item, slot.Stats) > 0)
			{
				return true;
			}
		}
		return false;
	}

	public static bool IsMoveAllAvailable(InventoryTabUi source, InventoryTabUi target)
	{
		if (source != null && target != null && target.InventoryCount > 0)
		{
			// Only the target's first inventory is tried as the destination.
			InventoryBase inventoryBase = target[0].Inventory;
			for (int i = 0; i < source.InventoryCount; i++)
			{
				if (InventoryControl.CanTransferAll(source[i].Inventory, inventoryBase))
				{
					return true;
				}
			}
		}
		return false;
	}

	public static void MoveAll(InventoryTabUi sourceTab, IInventoryView target, bool useLocalPrediction, GameObject user)
	{
		InventoryBase inventoryBase = target?.Inventory;
		if (sourceTab == null || inventoryBase == null)
		{
			return;
		}
		for (int i = 0; i < sourceTab.InventoryCount; i++)
		{
			IInventoryView sourceView = sourceTab[i];
			// A null user skips validation; otherwise inventories that fail it are left untouched.
			if (user != null && !InventoryControl.ValidateCommand(sourceView.Inventory, inventoryBase, user))
			{
				continue;
			}
			// Three cases: a virtual target gets Create called for each readable source slot at
			// the same index, a virtual source is cleared instead of transferred, and otherwise
			// the contents are transferred.
			if (inventoryBase.TryCast<IInventoryVirtual>(out var _))
			{
				for (int j = 0; j < sourceView.SlotCount; j++)
				{
					if (sourceView.TryGetSlot(j, out var slot))
					{
						InventoryControl.Create(inventoryBase, j, slot);
					}
				}
			}
			else if (sourceView.Inventory.TryCast<IInventoryVirtual>(out var _))
			{
				if (sourceView.Inventory is InventorySlotsBase slots)
				{
					InventoryControl.Clear(slots);
				}
			}
			else
			{
				if (!NetworkServer.active && useLocalPrediction)
				{
					PredictMoveAll(sourceView, target);
				}
				InventoryControl.TransferAll(sourceView.Inventory, inventoryBase);
			}
		}
	}

	public static void Restack(InventoryTabUi source, GameObject user)
	{
		if (source != null)
		{
			for (int i = 0; i < source.InventoryCount; i++)
			{
				InventoryBase inventoryBase = source[i].Inventory;
				if (inventoryBase.TryCast<IInventoryRestack>(out var inventoryRestack) && (user == null || InventoryControl.ValidateCommand(inventoryBase, inventoryBase, user)))
				{
					InventoryControl.Restack(inventoryBase);
				}
			}
		}
	}

	public static void Clear(InventoryTabUi source, GameObject user)
	{
		if (source != null)
		{
			for (int i = 0; i < source.InventoryCount; i++)
			{
				if (source[i].Inventory.TryCast<InventorySlotsBase>(out var slots) && (user == null || InventoryControl.ValidateCommand(slots, null, user)))
				{
					InventoryControl.Clear(slots);
				}
			}
		}
	}

	public static void TransferTo(this InventorySlotUi slot, InventoryTabUi otherTab, int hintTargetSlot, InventoryItem slotItem)
	{
		// Targets the tab's first view unless it holds the slot's own inventory, in which case the
		// second view is used when one exists.
		IInventoryView targetView = otherTab[0];
		if (targetView != null && slot.Inventory.Inventory == targetView.Inventory && otherTab.InventoryCount > 1)
		{
			targetView = otherTab[1];
		}
		if (targetView != null)
		{
			TransferTo(slot, targetView, hintTargetSlot, slotItem);
		}
	}

	public static void TransferTo(this InventorySlotUi slotUi, IInventoryView target, int hintTargetSlot, InventoryItem slot)
	{
		// Only predicts while the UI slot still shows the same item and matching stats. The amount
		// is clamped to what the slot holds, e.g. asking for 8 with 5 present gives 5, and this
		// clamped amount is also what Transfer receives.
		if (!NetworkServer.active && slotUi.TryGetSlot(out var currentSlot) && currentSlot.Item == slot.Item && currentSlot.Stats.Matches(slot.Stats))
		{
			slot.Amount = Mathf.Min(currentSlot.Amount, slot.Amount);
			PredictTransfer(slotUi, slot, target, hintTargetSlot, slot.Amount);
		}
		if (target.Inventory.TryCast<TrainUpgrades>(out var upgrades))
		{
			// A train core with at least as many slots as the current core, dropped by a local
			// player who is not crew, triggers the core access claim action instead of a transfer.
			if (slot.Item is TrainCoreItemDefinition trainCoreItemDefinition && trainCoreItemDefinition.SlotCount >= upgrades.Core.SlotCount && !upgrades.Crew.IsCrew(Player.Local) && upgrades.gameObject.TryGetComponentInChildren<TrainCoreAccess>(out var coreAccess))
			{
				coreAccess.ClaimAction.Use(Player.Local);
				return;
			}
			upgrades.ValidateUpgrade(slotUi.gameObject, slot.Item);
		}
		InventoryControl.Transfer(slotUi.Inventory.Inventory, slotUi.SlotIndex, target.Inventory, hintTargetSlot, slot);
	}

	private static void PredictMoveAll(IInventoryView source, IInventoryView target)
	{
		if (!source.TryCast<InventorySlotPanelUi>(out var panel))
		{
			return;
		}
		int count = Math.Min(source.SlotCount, panel.SlotCount);
		for (int i = 0; i < count; i++)
		{
			if (source.TryGetSlot(i, out var slot) && panel.TryGetElement(i, out var element))
			{
				PredictTransfer(element, slot, target, 0, slot.Amount);
			}
		}
	}

	private static void PredictTransfer(InventorySlotUi slotUi, InventoryItem slot, IInventoryView target, int hintTargetSlot, int transferAmount)
	{
		InventoryItem remaining = slot;
		// The moved amount is capped by the target's space. The rest becomes the source slot's
		// predicted item, which is emptied when nothing remains.
		transferAmount = Math.Min(target.Inventory.GetSpace(slot.Item, slot.Stats, transferAmount), transferAmount);
		remaining.Amount -= transferAmount;
		if (remaining.Amount <= 0)
		{
			remaining.Amount = 0;
			remaining.Item = null;
		}
		slotUi.SetPredictedItem(remaining);
		if (target.SlotCount <= 0 || !target.TryCast<InventorySlotPanelUi>(out var panel))
		{
			return;
		}
		// Dropping onto an incompatible item in the same view is predicted as a swap of the two
		// slots.
		if ((object)slotUi.Inventory == target && panel.TryGetElement(hintTargetSlot, out var element) && element.TryGetSlot(out var targetSlot) && !slot.IsCompatible(targetSlot.Item, targetSlot.Stats))
		{
			element.SetPredictedItem(slot);
			slotUi.SetPredictedItem(targetSlot);
			return;
		}
		int count = Math.Min(target.SlotCount, panel.Elements.Count);
		hintTargetSlot = Mathf.Clamp(hintTargetSlot, 0, count - 1);
		for (int i = 0; i < count && transferAmount > 0; i++)
		{
			// Starts at the hint and wraps around: with 4 slots and hint 2 the order is 2, 3, 0,
			// 1.
			int index = (i + hintTargetSlot) % count;
			if (!panel.TryGetElement(index, out var targetElement))
			{
				continue;
			}
			if (targetElement.TryGetSlot(out var elementSlot))
			{
				// Full stacks and stacks of another item are skipped, while empty slots and
				// partial matching stacks are filled up to MaxStack. For example, MaxStack 10 with
				// 7 present and 5 to move puts 3 here and carries 2 on.
				if (!(elementSlot.Item == null) && (elementSlot.Amount >= elementSlot.Item.MaxStack || !elementSlot.IsCompatible(slot.Item, slot.Stats)))
				{
					continue;
				}
			}
			int amount = Math.Min(slot.Item.MaxStack - elementSlot.Amount, transferAmount);
			targetElement.SetPredictedItem(new InventoryItem(slot.Item, elementSlot.Amount + amount, slot.Stats));
			transferAmount -= amount;
		}
	}
}
