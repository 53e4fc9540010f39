using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Behaviour that remembers which items were discovered.
/// </summary>
public class ItemMemory : TrackingBehaviour<ItemMemory>, IPersistentBehaviour<DataItemMemory>
{
	/// <summary>
	/// Collection of discovered items.
	/// </summary>
	private HashSet<ItemDefinition> m_knownItems = new HashSet<ItemDefinition>(16);

	/// <summary>
	/// Event raised when an item has been discovered.
	/// </summary>
	public event System.Action<ItemDefinition> ItemAdded;

	/// <summary>
	/// Gets collection containing discovered item definitions.
	/// </summary>
	[Display] public HashSetReader<ItemDefinition> KnownItems => m_knownItems;

	/// <summary>
	/// Marks item as discovered.
	/// </summary>
	/// <param name="item">Item definition.</param>
	public void AddKnownItem(ItemDefinition item)
	{
		if (NetworkServer.active && m_knownItems.Add(item))
		{
			ItemAdded?.Invoke(item);
		}
	}

	/// <summary>
	/// Marks mutliple items as discovered.
	/// </summary>
	/// <param name="items">Item collection.</param>
	public void AddKnownItems(ArrayReader<ItemDefinition> items)
	{
		foreach (ItemDefinition item in items)
		{
			AddKnownItem(item);
		}
	}

    public void Save(DataItemMemory data)
    {
		data.KnownItems = System.Linq.Enumerable.ToArray(m_knownItems);
    }

    public void Load(DataItemMemory data)
    {
		m_knownItems.Clear();
		foreach (ItemDefinition item in data.KnownItems)
        {
			if (item != null)
            {
				m_knownItems.Add(item);
            }
        }
    }
}
