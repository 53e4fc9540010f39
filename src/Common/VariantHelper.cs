/*
 * Struct enumerator that walks an item definition's variants, yielding an ItemVariant for each
 * index from 0 to VariantCount minus 1. GetEnumerator returns a copy of the struct itself, so it
 * can be used directly in foreach. Current read before the first MoveNext reports index -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rock.Collections;

public struct VariantIterator : IEnumerator<ItemVariant>, IEnumerable<ItemVariant>
{
    private ItemDefinition  m_item;
    private int             m_index;

    public VariantIterator(ItemDefinition item)
    {
        m_item  = item;
        m_index = -1;
    }

    ItemVariant IEnumerator<ItemVariant>.Current => Current;
    object      IEnumerator.Current => Current;

    public ItemVariant Current => new ItemVariant { Item = m_item, VariantIndex = m_index };

    public bool MoveNext()
    {
        m_index++;
        return m_index < m_item.VariantCount;
    }
    
    public void Reset()
    {
        m_index = -1;
    }
    
    void IDisposable.Dispose() {}

    public VariantIterator GetEnumerator()
    {
        return this;
    }

    IEnumerator<ItemVariant> IEnumerable<ItemVariant>.GetEnumerator()
    {
        return GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
