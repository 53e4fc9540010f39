using System.Collections.Generic;

/// <summary>Read-only view of a live property set; a reader of no set is empty.</summary>
public readonly struct PropertySetReader
{
    public static readonly PropertySetReader EmptySet = default;

    private readonly PropertySet m_set;

    public PropertySetReader(PropertySet set)
    {
        m_set = set;
    }

    public int Count => m_set != null ? m_set.Count : 0;

    public ListReader<PropertyItem> Items => m_set != null ? m_set.Items : ListReader<PropertyItem>.Empty;

    public static implicit operator PropertySetReader(PropertySet set) => new PropertySetReader(set);

    /// <summary>The set the reader shows, null for an empty reader: for the owner of the set to change it.</summary>
    public static PropertySet GetInternalSet(PropertySetReader reader) => reader.m_set;

    public bool Contains(Property property) => m_set != null && m_set.Contains(property);

    public bool TryGet(Property property, out PropertyValue value)
    {
        value = PropertyValue.Null;
        return m_set != null && m_set.TryGet(property, out value);
    }

    /// <summary>True when both hold the same properties with the same values, in any order.</summary>
    public bool Matches(PropertySetReader other)
    {
        if (Count != other.Count)
            return false;
        foreach (var item in Items)
        {
            if (!other.TryGet(item.Property, out var value) || value != item.PropertyValue)
                return false;
        }
        return true;
    }

    /// <summary>A new set holding the same properties.</summary>
    public PropertySet Clone() => m_set != null ? m_set.Clone() : new PropertySet();
}
