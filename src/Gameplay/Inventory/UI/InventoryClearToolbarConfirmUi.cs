/*
 * Confirmation panel for clearing a toolbar. Activate must supply the slot and config before
 * ClearConfig uses them. While the panel is enabled, the inventory canvas takes no input, and
 * disabling the panel, which ClearConfig does, gives input back.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class InventoryClearToolbarConfirmUi : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private GameObject m_defaultSelectable;

    [NotNull]
    [SerializeField]
    private CanvasGroup m_inventoryCanvasGroup;

    private InventorySlotUiInteraction m_slotUi;
    private ToolbarConfig m_config;

    private void OnEnable()
    {
        m_inventoryCanvasGroup.interactable = false;
        // Moves selection onto the panel so keyboard or gamepad input lands here rather than on
        // the now inactive inventory.
        EventSystem.current.SetSelectedGameObject(m_defaultSelectable);
    }

    private void OnDisable()
    {
        m_inventoryCanvasGroup.interactable = true;
    }

    public void Activate(InventorySlotUiInteraction inventorySlotUiInteraction, ToolbarConfig config)
    {
        m_slotUi = inventorySlotUiInteraction;
        m_config = config;

        gameObject.SetActive(true);
    }

    public void ClearConfig()
    {
        // Sets every toolbar slot to null.
        for (int i = 0; i < m_config.Slots.Count; i++)
            m_config.SetSlot(i, null);

        m_slotUi.ShowToolbarBriefly();

        gameObject.SetActive(false);
    }
}
