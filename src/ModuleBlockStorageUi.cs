/*
 * Shows how many inventory slots of a storage module are used, as used/capacity text. The
 * component disables itself when the module has no Inventory or has a DestroyedModule, and Update
 * only reformats the text when the inventory Version changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ModuleBlockStorageUi : ModuleBlockUi
{
    [SerializeField, NotNull]
    private Image m_dataFieldIcon;
    [SerializeField, NotNull]
    private TextMeshProUGUI m_textDataField;

    private ActiveUsers m_activeUser;
    private Inventory m_inventory;
    private int m_version;

    private void OnEnable()
    {
        enabled = Module.TryGetComponent(out m_inventory) && Module.DestroyedModule == null;
        ShowUi(enabled);
        m_activeUser = Module.ActiveUsers;
        m_version = -1;
    }

    private void OnDisable()
    {
        m_inventory = null;
        ShowUi(false);
    }

    private void Update()
    {
        if (m_version != m_inventory.Version)
        {
            m_version = m_inventory.Version;
            int capacity = m_inventory.Capacity;
            // SlotUsage is scaled by capacity and rounded, so 0.5 usage of 12 slots shows 6/12.
            int value = Mathf.RoundToInt(m_inventory.SlotUsage * capacity);
            m_textDataField.SetTextFormat("{0}/{1}", value, capacity);
        }
    }

    public void ToggleState()
    {
        m_activeUser.Use(Player.Local);
    }

    private void ShowUi(bool show)
    {
        m_dataFieldIcon.gameObject.SetActive(show);
        m_textDataField.gameObject.SetActive(show);
    }
}
