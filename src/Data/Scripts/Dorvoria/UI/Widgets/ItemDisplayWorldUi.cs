/*
 * Displays an item's sprite, count text and an optional marker on world-space renderers. Unlike
 * ItemDisplayUi, it applies changes immediately inside SetItem. Only the part whose inputs differ
 * from the stored ones is redrawn, and OnEnable reapplies all three parts.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemDisplayWorldUi : MonoBehaviour
{
    [NotNull]
    [SerializeField] private string m_format = "{0}/{1}";
    [NotNull]
    [SerializeField] private string m_singleFormat = "{0}";

    [NotNull]
    [SerializeField] private SpriteRenderer m_icon;
    [SerializeField] private TextMeshPro m_text;
    [SerializeField] private GameObject m_marker;
    [SerializeField] private Sprite m_defaultIcon;
    
    private Sprite m_itemIcon;
    private int m_targetCount;
    private int m_inventoryCount;
    private bool m_markerVisible;
    private Color m_textColor;
    
    public Sprite Item => m_itemIcon;
    public int InventoryCount => m_inventoryCount;
    public int TargetCount => m_targetCount;
    public Color TextColor => m_textColor;

    /// <summary>
    /// Reads the marker object's actual state, which can differ from the last requested
    /// m_markerVisible.
    /// </summary>
    public bool MarkerVisible => m_marker != null && m_marker.activeSelf;

    private void OnEnable()
    {
        UpdateIcon();
        UpdateText();
        UpdateMarker();
    }
    
    [PublicAPI]
    public void SetItem(Sprite itemIcon, int inventoryCount = 0, int targetCount = 0, Color textColor = default, bool markerVisible = false)
    {
        if (m_itemIcon != itemIcon)
        {
            m_itemIcon = itemIcon;
            UpdateIcon();
        }

        if (m_inventoryCount != inventoryCount || m_targetCount != targetCount || m_textColor != textColor)
        {
            m_inventoryCount = inventoryCount;
            m_targetCount = targetCount;
            m_textColor = textColor;
            UpdateText();
        }
        
        // Compared with the last request, not with the object; UpdateMarker then checks the
        // object's own state before toggling it.
        if (m_markerVisible != markerVisible)
        {
            m_markerVisible = markerVisible;
            UpdateMarker();
        }
    }

    private void UpdateIcon()
    {
        // A null item shows m_defaultIcon instead of leaving the renderer empty.
        m_icon.sprite = m_itemIcon != null ? m_itemIcon : m_defaultIcon;
    }
    
    private void UpdateText()
    {
        // The text is optional; without it only the icon and the marker are shown.
        if (m_text != null)
        {
            m_text.color = m_textColor;
            m_text.SetTextFormat(m_targetCount > 0 ? m_format : m_singleFormat, Format.Multiples(m_inventoryCount), Format.Multiples(m_targetCount));
        }
    }

    private void UpdateMarker()
    {
        if (m_marker != null && m_marker.activeSelf != m_markerVisible)
        {
            m_marker.SetActive(m_markerVisible);
        }
    }
}
