/*
 * Keeps property values in a list with at most one entry per property. Set finds an existing entry
 * by property and overwrites it in place, otherwise it appends, and lookups scan the list in
 * order.
 */
using System.Collections.Generic;

/// <summary>Properties with their values, each property at most once (the stats of an item, of an inventory slot).</summary>
public class PropertySet
{
    private readonly List<PropertyItem> m_items;

    public PropertySet() : this(0) { }

    public PropertySet(int capacity)
    {
        m_items = new List<PropertyItem>(capacity);
    }

    public PropertySet(Property property, PropertyValue value) : this(1)
    {
        Set(property, value);
    }

    public int Count => m_items.Count;

    public ListReader<PropertyItem> Items => m_items;

    public void Set(Property property, PropertyValue value) => Set(new PropertyItem(property, value));

    public void Set(PropertyItem item)
    {
        // Replacing keeps the entry's position, so list order follows when each property was first
        // added.
        int index = IndexOf(item.Property);
        if (index >= 0)
            m_items[index] = item;
        else
            m_items.Add(item);
    }

    /// <summary>Makes this set hold the same properties as the other.</summary>
    public void SetStats(PropertySetReader stats)
    {
        // Clears first, so properties absent from the source are dropped.
        m_items.Clear();
        foreach (var item in stats.Items)
            m_items.Add(item);
    }

    public bool Remove(Property property)
    {
        int index = IndexOf(property);
        if (index >= 0)
            m_items.RemoveAt(index);
        return index >= 0;
    }

    public void Clear() => m_items.Clear();

    public bool Contains(Property property) => IndexOf(property) >= 0;

    public bool TryGet(Property property, out PropertyValue value)
    {
        int index = IndexOf(property);
        value = index >= 0 ? m_items[index].PropertyValue : PropertyValue.Null;
        return index >= 0;
    }

    /// <summary>Finds the property by its asset name.</summary>
    public bool TryGet(string propertyName, out PropertyValue value)
    {
        // Compares the asset name, not the display Name, and returns the first match.
        int index = m_items.FindIndex(s => s.Property != null && s.Property.name == propertyName);
        value = index >= 0 ? m_items[index].PropertyValue : PropertyValue.Null;
        return index >= 0;
    }

    public PropertySet Clone()
    {
        // A new list with the same entries, so later Set or Remove calls on either set leave the
        // other unchanged.
        var result = new PropertySet(m_items.Count);
        result.m_items.AddRange(m_items);
        return result;
    }

    /// <summary>
    /// Linear search comparing property references with ==.
    /// </summary>
    private int IndexOf(Property property)
    {
        for (int i = 0; i < m_items.Count; i++)
        {
            if (m_items[i].Property == property)
                return i;
        }
        return -1;
    }
}
