/*
 * Fills one pickup notification row: the item's icon goes into the image, and its name and amount
 * go into the text through the serialized format string.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PickupNotificationItemUi : ItemElement<InventoryItem>
{
    /// <summary>
    /// With the default format, a pickup of 3 items shows the item name followed by "x3".
    /// </summary>
    [NotNull, SerializeField] private string m_formatString = "{0} x{1}";
    [NotNull, SerializeField] private Image m_icon;
    [NotNull, SerializeField] private TMP_Text m_text;

    public override void SetData(in InventoryItem data)
    {
        m_icon.sprite = data.Item.Icon;
        m_text.SetTextFormat(m_formatString, data.Item.Name, data.Amount);
    }

    private void Reset()
    {
        m_icon = GetComponentInChildren<Image>();
        m_text = GetComponentInChildren<TMP_Text>();
    }
}
