/*
 * Base for inventories that expose indexed slots. Restack takes each occupied slot that still has
 * room for one more of its item, removes the whole stack from that slot and adds it back, so Add
 * decides where it goes.
 */
using UnityEngine;

namespace Dorvoria
{
	public abstract class InventorySlotsBase : InventoryBase, IInventoryRestack
	{
		private static PropertySet m_tmpStats = new PropertySet(8);
		public abstract int Capacity { get; }
		public abstract int UsedSlotCount { get; }
		public abstract bool TryGetSlot(int slotIndex, out InventoryItem slot);
		public virtual void Restack()
		{
			int capacity = Capacity;
			for(int i = 0; i < capacity; i++)
			{
				if(TryGetSlot(i, out InventoryItem slot) && GetSpace(slot.Item, slot.Stats, 1) > 0)
				{
					// Stats are copied into the shared buffer before Remove, so the re-add still
					// has them if removal clears the slot's stat set.
					m_tmpStats.SetStats(slot.Stats);
					int stillRemaining = Remove(null, slot.Item, slot.Stats, slot.Amount, i);
					Add(null, slot.Item, m_tmpStats, stillRemaining);
					m_tmpStats.Clear();
				}
			}
		}
	}
}
