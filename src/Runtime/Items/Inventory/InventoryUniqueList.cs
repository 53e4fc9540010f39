/*
 * Wraps an inventory view in which every entry is valid and no two entries are compatible, so each
 * item-and-stats pair appears at most once. Create builds such a list by compacting and merging
 * entries into a storage array. IsUnique checks the property, and CreateUnsafe wraps items without
 * checking or merging.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Dorvoria
{
	public readonly struct InventoryUniqueList : IEnumerable<InventoryItem>
	{
		public readonly InventoryReader Items;
		public int Count => Items.Count;
		private InventoryUniqueList(InventoryReader items)
		{
			Items = items;
		}
		/// <summary>
		/// Returns the amount of the first compatible entry, or 0 if no entry matches.
		/// </summary>
		public int GetAmount(ItemDefinition item, PropertySetReader stats)
		{
			using (ArraySlice<InventoryItem>.Enumerator enumerator = Items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					InventoryItem slot = enumerator.Current;
					if (slot.IsCompatible(item, stats))
					{
						return slot.Amount;
					}
				}
			}
			return 0;
		}
		public ArraySlice<InventoryItem>.Enumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}

		IEnumerator<InventoryItem> IEnumerable<InventoryItem>.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>
		/// Pairwise O(n²) check that returns false on the first invalid entry or compatible pair,
		/// and true for an empty reader.
		/// </summary>
		public static bool IsUnique(InventoryReader items)
		{
			for(int i = 0; i < items.Count; i++)
			{
				var item = items[i];
				if(!item.IsValid)
				{
					return false;
				}
				for(int j = i + 1; j < items.Count; j++)
				{
					if(item.IsCompatible(items[j]))
					{
						return false;
					}
				}
			}
			return true;
		}
		public static InventoryUniqueList CreateUnsafe(ArrayReader<InventoryItem> items)
		{
			return CreateUnsafe(items, items.Count);
		}
		public static InventoryUniqueList CreateUnsafe(ArrayReader<InventoryItem> items, int count)
		{
			return new InventoryUniqueList(new InventoryReader(items, count));
		}
		public static InventoryUniqueList Create(InventoryItem[] storage)
		{
			return Create(new InventoryReader(storage, storage.Length), storage);
		}
		/// <summary>
		/// Compacts in a single pass: invalid entries are dropped, an entry compatible with one
		/// already written adds its amount to it, and all others move down to i - removedItems.
		/// Because that write index never exceeds i, storage may be the source array itself.
		/// Example: [A×2, invalid, A×3, B×1] gives [A×5, B×1] with 2 entries removed.
		/// </summary>
		public static InventoryUniqueList Create(InventoryReader source, InventoryItem[] storage)
		{
			int removedItems = 0;
			for(int i = 0; i < source.Count; i++)
			{
				InventoryItem item = source[i];
				if(!item.IsValid)
				{
					removedItems++;
				}
				else
				{
					if(InventoryExtensions.TryGetIndex(new InventoryReader(storage, i - removedItems), item.Item, item.Stats, out var index))
					{
						storage[index].Amount += item.Amount;
						removedItems++;
					}
					else
					{
						storage[i - removedItems] = item;
					}
				}
			}
			if(removedItems > 0)
			{
				// Clears the now-unused tail within the first source.Count entries; any entries
				// beyond that are left untouched.
				Array.Clear(storage, source.Count - removedItems, removedItems);
			}
			return new InventoryUniqueList(new InventoryReader(storage, source.Count - removedItems));
		}
	}
}
