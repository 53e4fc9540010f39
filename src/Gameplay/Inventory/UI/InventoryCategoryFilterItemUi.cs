/*
 * A button for one category in an InventoryCategoryFilter. SetData shows the category's icon,
 * tooltip and on state. Toggling the button or right-clicking it sets the category on the owning
 * filter and also on its linked filter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventoryCategoryFilterItemUi : ItemElement<ItemCategory>, IPointerClickHandler
{
    [NotNull]
    [SerializeField]
    private InventoryCategoryFilter m_filter;

    [NotNull]
    [SerializeField]
    private Toggle m_toggle;

    [NotNull]
    [SerializeField]
    private Image m_icon;

    private ItemCategory m_category;

    [SerializeField]
    private TooltipText m_tooltip;

    public override void SetData(in ItemCategory data)
    {
        m_category = data;

        m_icon.overrideSprite = data != null ? data.Icon : null;

        if (m_tooltip != null)
        {
            m_tooltip.SetText(data != null ? data.Name : string.Empty);
        }

        // SetIsOnWithoutNotify matters here: SetFilter calls UpdateData, which calls SetData
        // again, so a notifying change would call OnToggleActivated again.
        m_toggle.SetIsOnWithoutNotify(m_filter.ActiveCategory == data);
    }

    public void OnToggleActivated(bool activated)
    {
        m_filter.SetFilter(m_category, activated);

        // The linked filter always gets the category as active, even when the toggle was switched
        // off here.
        if (m_filter.LinkedFilter != null)
            m_filter.LinkedFilter.SetFilter(m_category, true);
    }

    void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
    {
        // A right-click only ever turns the category on, so it never reaches the "no filter"
        // state.
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            m_filter.SetFilter(m_category, true);
            
            if (m_filter.LinkedFilter != null)
                m_filter.LinkedFilter.SetFilter(m_category, true);
        }
    }
}
