/*
 * Displays one item icon with a count or count/target text and an optional progress slider on a UI
 * canvas. The setters and SetItem only store values and raise m_dirty, and Update redraws once per
 * frame when it is set. Several changes in one frame therefore cost a single text rebuild.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemDisplayUi : MonoBehaviour
{
    [NotNull]
    [SerializeField] private string m_format = "{0}/{1}";
    [NotNull]
    [SerializeField] private string m_singleFormat = "{0}";
    [NotNull]
    [SerializeField] private Image m_icon;
    [NotNull]
    [SerializeField] private TextMeshProUGUI m_text;
    [NotNull]
    [SerializeField] private Slider m_progress;

    private Sprite m_itemIcon;
    private int m_targetCount;
    private int m_inventoryCount;
    private bool m_dirty;

    public Sprite Item
    {
        get => m_itemIcon;
        set
        {
            m_itemIcon = value;
            m_dirty = true;
        }
    }

    public int InventoryCount
    {
        get => m_inventoryCount;
        set
        {
            m_inventoryCount = value;
            m_dirty = true;
        }
    }
    
    public int TargetCount
    {
        get => m_targetCount;
        set
        {
            m_targetCount = value;
            m_dirty = true;
        }
    }

    private void OnEnable()
    {
        // Update does not run while the component is disabled, so forcing a redraw here shows
        // values that were set in the meantime.
        m_dirty = true;
    }

    private void Update()
    {
        if (m_dirty)
        {
            m_icon.overrideSprite = m_itemIcon;
            // A positive target picks m_format, so counts 3 and 10 fill both placeholders of
            // "{0}/{1}"; a zero or negative target uses m_singleFormat with the inventory count
            // only.
            m_text.SetTextFormat(m_targetCount > 0 ? m_format : m_singleFormat, Format.Multiples(m_inventoryCount), Format.Multiples(TargetCount));
            m_dirty = false;
            
            m_icon.enabled = m_itemIcon != null;
            m_text.enabled = m_itemIcon != null;
        }
    }

    [PublicAPI]
    public void SetItem(Sprite itemIcon, int inventoryCount, int targetCount, float? progress)
    {
        m_itemIcon = itemIcon;
        m_inventoryCount = inventoryCount;
        m_targetCount = targetCount;
        m_dirty = true;
        
        // Unlike the other values, the slider is applied at once rather than in Update; null
        // progress hides it and resets its value to 0.
        m_progress.gameObject.SetActive(progress != null);
        m_progress.value = progress ?? 0;
    }
}
