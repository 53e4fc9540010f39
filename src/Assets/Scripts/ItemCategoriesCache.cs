/*
 * Keeps all item categories sorted by SortOrder, using itself as the comparer. It sorts again on
 * access whenever LocalizationManager.Version differs from the version seen at the last sort.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ItemCategoriesCache : RuntimeAssetCache<ItemCategoriesCache>, IComparer<ItemCategory>
{
    private readonly ItemCategory[] m_categories;
    private int m_localizationVersion;

    public ArrayReader<ItemCategory> ItemCategories
    {
        get
        {
            // The check is lazy: nothing is re-sorted until the list is read after a version
            // change.
            if (m_localizationVersion != LocalizationManager.Version)
            {
                Array.Sort(m_categories, this);
                m_localizationVersion = LocalizationManager.Version;
            }
            return m_categories;
        }
    }

    public ItemCategoriesCache()
    {
        m_categories = RuntimeAssetDatabase.Get<ItemCategory>().ToArray();
        Array.Sort(m_categories, this);
        m_localizationVersion = LocalizationManager.Version;
    }

    int IComparer<ItemCategory>.Compare(ItemCategory x, ItemCategory y)
    {
        return x.SortOrder.CompareTo(y.SortOrder);
    }
}
