/*
 * When enabled, copies the item filter of the display panel bound to the UI context, or null if
 * there is none, into both the category filter and the all-slot panel. If the active category is
 * no longer listed, it resets to the first category.
 */
using UnityEngine;

/// <summary>
/// Order -1 runs this component's callbacks before those of scripts at the default order 0.
/// </summary>
[DefaultExecutionOrder(-1)]
public class DisplayPanelFilter : MonoBehaviour
{
    [NotNull] [SerializeField] private UiContext m_context;
    [NotNull] [SerializeField] private InventoryCategoryFilter m_filter;
    [NotNull] [SerializeField] private InventoryAllSlotPanelUi m_allInventory;

    private void OnEnable()
    {
        ItemFilterAsset itemFilter = m_context != null && m_context.Context.TryGetComponentSafe(out ItemDisplayPanelInventory container)
                                         ? container.Panel.Filter
                                         : null;

        m_filter.ItemFilter = itemFilter;
        m_allInventory.ItemFilter = itemFilter;

        if (!m_filter.Categories.Contains(m_filter.ActiveCategory))
        {
            m_filter.ActiveCategory = m_filter.Categories.At(0);
        }
    }
}
