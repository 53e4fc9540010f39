/*
 * Read-only view over a slot array that limits enumeration to Count. The public GetEnumerator
 * returns the struct enumerator, which foreach uses directly; the interface versions return it
 * through the interface types.
 */
using System.Collections;
using System.Collections.Generic;

namespace Dorvoria
{
	public readonly struct InventoryReader : IEnumerable<InventoryItem>
	{
		public readonly ArrayReader<InventoryItem> Slots;
		public readonly int Count;
		/// <summary>
		/// Reads the underlying array directly, so this is not limited by Count.
		/// </summary>
		public InventoryItem this[int index] => Slots[index];

		public InventoryReader(ArrayReader<InventoryItem> items, int count)
		{
			Slots = items;
			Count = count;
		}
		public ArraySlice<InventoryItem>.Enumerator GetEnumerator()
		{
			return new ArraySlice<InventoryItem>.Enumerator(Slots, 0, Count);
		}
		IEnumerator<InventoryItem> IEnumerable<InventoryItem>.GetEnumerator()
		{
			return GetEnumerator();
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
