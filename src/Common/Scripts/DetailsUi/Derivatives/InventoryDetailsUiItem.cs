/*
 * Displays one inventory item's amount and icon and activates its own object. Reset fills the
 * references in the editor and takes the last SpriteRenderer among the children, or null if there
 * is none.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class InventoryDetailsUiItem : MonoBehaviour
{
    [SerializeField]
    private TMP_Text m_amount;
    [SerializeField]
    private SpriteRenderer m_icon;

    public TMP_Text Amount { get => m_amount; set => m_amount = value; }
    public SpriteRenderer Icon { get => m_icon; set => m_icon = value; }

    void Reset()
    {
        gameObject.TryGetComponentInChildren(out m_amount);
        m_icon = GetComponentsInChildren<SpriteRenderer>().LastOrDefault();
    }

    public void UpdateUi(InventoryItem item)
    {
        if (m_amount != null) {
            m_amount.SetTextValue(item.Amount);
        }

        if (m_icon != null) {
            m_icon.sprite = item.Item.Icon;
        }

        gameObject.SetActive(true);
    }
}
