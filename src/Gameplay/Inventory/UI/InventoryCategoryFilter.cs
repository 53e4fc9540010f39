/*
 * Keeps a list of item categories that pass the current ItemFilter and tracks which one is active.
 * The list is built from the global category cache in UpdateFilter, and UpdateData pushes it to
 * the button collection and the optional "no filter" element. A null active category means no
 * category is picked, and it is reachable only through paths that check m_noFilter. Changes made
 * through SetNextFilter are mirrored to a linked filter.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InventoryCategoryFilter : MonoBehaviour
{
    [SerializeField]
    private ItemCollection<ItemCategory> m_filterButtons;

    [SerializeField]
    private ItemElement<ItemCategory> m_noFilter;

    [Tooltip("Automatically reset the filter in OnEnable")]
    [SerializeField]
    private bool m_autoResetFilter;

    [SerializeField]
    private InventoryCategoryFilter m_linkedFilter;

    /// <summary>
    /// Rebuilt by UpdateFilter in Awake and whenever ItemFilter changes, so its indices shift with
    /// the filter; 32 is only the starting capacity.
    /// </summary>
    private List<ItemCategory> m_categories = new List<ItemCategory>(32);

    public InventoryCategoryFilter LinkedFilter => m_linkedFilter;

    /// <summary>
    /// Null here is the "no filter" state; it is also what IndexOf misses, giving index -1 in
    /// SetNextFilter.
    /// </summary>
    private ItemCategory m_activeCategory;

    private ItemFilterAsset m_filter;

    public ItemCategory ActiveCategory
    {
        get
        {
            return m_activeCategory;
        }
        set
        {
            OnActiveCategoryChanging(value);
        }
    }

    public ItemFilterAsset ItemFilter
    {
        get
        {
            return m_filter;
        }
        set
        {
            // Rebuild the category list before pushing data, so the buttons show the categories
            // the new filter allows.
            if (m_filter != value)
            {
                m_filter = value;
                UpdateFilter();
                UpdateData();
            }
        }
    }

    public ListReader<ItemCategory> Categories => m_categories;

    private void Awake()
    {
        UpdateFilter();
    }

    private void OnEnable()
    {
        // Without a "no filter" element, a null category has no button, so the first allowed
        // category is picked instead. If the list is empty, that result depends on At.
        if (ActiveCategory == null || m_autoResetFilter)
            ActiveCategory = m_noFilter != null ? null : m_categories.At(0);

        // Runs even when the category did not change, because the setter only refreshes on a real
        // change.
        UpdateData();
    }

    public void NextFilter()
    {
        SetNextFilter(1, true);
    }

    public void PreviousFilter()
    {
        SetNextFilter(-1, true);
    }

    public void SetNextFilter(int offset, bool wrap)
    {
        // Gives -1 when the active category is null or was dropped from the list by a filter
        // change.
        int index = m_categories.IndexOf(m_activeCategory);

        if (wrap)
        {
            // The count passed to Wrap is one smaller when there is no "no filter" element, so the
            // same offset covers a range that is one step shorter.
            int count = (m_noFilter != null ? m_categories.Count : m_categories.Count - 1);
            index = MathUtil.Wrap(index + offset, count);
        }
        else
        {
            // With a "no filter" element the range is shifted by one so -1, the null slot, is
            // reachable: from index 0 with offset -1, Clamp(0, 0, Count) - 1 gives -1, and from -1
            // with offset +1 it gives 0. Without one, the result stays in 0..Count-1.
            index = m_noFilter != null ? Mathf.Clamp(index + offset + 1, 0, m_categories.Count) - 1 : Mathf.Clamp(index + offset, 0, m_categories.Count - 1);
        }

        ActiveCategory = m_categories.At(index);
        // Only this path and the item buttons push the choice to the linked filter; SetFilter
        // itself does not forward it.
        if (LinkedFilter != null)
            LinkedFilter.SetFilter(ActiveCategory, true);
    }

    public void SetFilter(ItemCategory filter, bool active)
    {
        // Turning a category off clears it only when a "no filter" element exists to show that
        // state; otherwise nothing changes.
        if (active)
        {
            ActiveCategory = filter;
        }
        else if (m_noFilter != null)
        {
            ActiveCategory = null;
        }
    }

    private void OnActiveCategoryChanging(ItemCategory newFilter)
    {
        // Setting the same category again skips the refresh.
        if (m_activeCategory != newFilter)
        {
            m_activeCategory = newFilter;
            UpdateData();
        }
    }

    private void UpdateFilter()
    {
        m_categories.Clear();

        // Keeps the cache's order, so button order follows the cache.
        foreach(var cat in RuntimeAssetCache<ItemCategoriesCache>.Instance.ItemCategories)
        {
            if (IncludesCategory(cat))
                m_categories.Add(cat);
        }
    }

    public void UpdateData()
    {
        if (m_noFilter != null)
            m_noFilter.SetData(null);

        m_filterButtons.SetData(m_categories.GetEnumerator());
    }

    public bool IncludesCategory(ItemCategory category)
    {
        // A null filter allows every category. Otherwise a category is allowed if it is listed
        // directly or if any item in the filter belongs to it.
        if (m_filter == null || ArrayHelper.Contains(m_filter.Categories, category))
            return true;

        foreach (var item in m_filter.Items)
        {
            if (item.Category == category)
                return true;
        }

        return false;
    }
}
