/*
 * Keeps a snapshot of an inventory plus a queue of slot indices that changed, so a caller can send
 * a chosen number of recent changes and apply them remotely. Update diffs against the snapshot and
 * queues changes, Serialize writes from the snapshot, and the static Deserialize reads the same
 * index-plus-slot pairs.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace Dorvoria
{
	public class InventorySyncChangeList
	{
		private InventoryState m_state = new InventoryState();
		private ArrayQueue<int> m_changedSlots = new ArrayQueue<int>(16);
		public void Reset(Inventory inventory)
		{
			m_state.Reset(inventory);
			m_changedSlots.Clear();
		}
		public int Update(Inventory inventory)
		{
			int changedSlots = 0;
			// Scanning up to the larger of the two counts treats slots past the current SlotCount
			// as Null, so a shrunk inventory still reports its removed slots as changed.
			int itemCount = Mathf.Max(inventory.SlotCount, m_state.Count);
			for(int i = 0; i < itemCount; i++)
			{
				InventoryItem slot = i < inventory.SlotCount ? inventory.Slots[i] : InventoryItem.Null;
				if(m_state.HasSlotChanged(i, slot))
				{
					Enqueue(i);
					changedSlots++;
				}
			}
			m_state.Reset(inventory);
			return changedSlots;
		}
		public void Enqueue(int slotIndex)
		{
			m_changedSlots.Enqueue(slotIndex);
		}
		public void Dequeue(int count)
		{
			m_changedSlots.Dequeue(count);
		}
		public void Serialize(NetworkWriter writer, int changeCount)
		{
			var writtenBits = default(BitField128);
			for(int i = 0; i < changeCount; i++)
			{
				// Reads from the end of the queue, so the changeCount most recently enqueued
				// indices are written, with slot data taken from the snapshot rather than the live
				// inventory.
				int changedSlot = m_changedSlots[m_changedSlots.Count - 1 - i];
				if(changedSlot >= 128)
				{
					Debug.LogError("InventorySyncChangeList supports only inventories with 128 slots or less");
				}
				else if(!MathUtil.GetBit(ref writtenBits, changedSlot))
				{
					MathUtil.SetBit(ref writtenBits, changedSlot);
				}
				writer.WritePackedUInt32((uint)changedSlot);
				InventoryState.InventoryElement element = m_state[changedSlot];
				NetworkInventorySerialization.SerializeSlot(writer, element.Item, element.Amount, m_state.Stats, element.StatOffset, element.StatCount);
			}
		}
		/// <summary>
		/// The change count is not written to the stream, so the caller must pass the same
		/// changeCount that was used in Serialize.
		/// </summary>
		public static void Deserialize(NetworkReader reader, int changeCount, Inventory inventory, PropertySet temporarySet)
		{
			for(int i = 0; i < changeCount; i++)
			{
				int slotIndex = (int)reader.ReadPackedUInt32();
				InventoryItem slot = NetworkInventorySerialization.DeserializeSlot(reader, temporarySet);
				inventory.SetSlot(slotIndex, slot);
			}
		}
	}
}
