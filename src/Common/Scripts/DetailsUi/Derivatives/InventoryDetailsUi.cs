/*
 * Summarizes an inventory. The title and icon come from an optional InventoryUiData on the target.
 * Valid slots fill the item widgets up to their count, a plus label counts the rest, and an empty
 * marker appears when nothing is shown.
 */
using System;
using TMPro;
using UnityEngine;

public class InventoryDetailsUi : DetailsUi<Inventory>
{
    [SerializeField] protected TMP_Text m_title = null;
    [SerializeField] protected SpriteRenderer m_titleIcon = null;
    [SerializeField] protected TMP_Text m_plusText = null;
    [SerializeField] protected string m_plusFormat = "+{0}";
    [SerializeField] protected InventoryDetailsUiItem[] m_items = EmptyArray<InventoryDetailsUiItem>.Value;
    [SerializeField] protected GameObject m_empty = null;

    protected InventoryUiData m_uiData;

    protected override void UpdateUi(Inventory target, ToolInput input)
    {
        string title = null;
        Sprite titleIcon = null;

        // Without ui data, the title and icon are set to null rather than keeping values from a
        // previous target.
        if (target.TryCacheComponent(ref m_uiData)) {
            title = m_uiData.Title;
            titleIcon = m_uiData.TitleIcon;
        }

        if (m_title != null) {
            m_title.text = title;
        }

        if (m_titleIcon != null) {
            m_titleIcon.sprite = titleIcon;
        }

        var count = target.UsedSlotCount;
        var size = Math.Min(count, m_items.Length);

        // Walks the slots, skipping invalid ones, and fills widgets in order. j counts the filled
        // widgets. For example, with 7 used slots and 5 widgets, size is 5, the first five valid
        // slots are shown and the plus text reads "+2".
        for (int i = 0, j = 0; i < target.SlotCount && j < size; i++) {
            var item = target.Slots[i];

            if (item.IsValid) {
                m_items[j].UpdateUi(item);
                j++;
            }
        }

        // Hides widgets beyond size, which may still be active from a previous target because item
        // UpdateUi activates them.
        for (int i = 0; i < m_items.Length; i++) {
            m_items[i].gameObject.SetActive(i < size);
        }

        if (m_plusText != null) {
            var restCount = count - size;
            m_plusText.gameObject.SetActive(restCount > 0);
            // The text is formatted even while hidden, so it is current when shown.
            m_plusText.SetTextFormat(m_plusFormat, restCount);
        }

        if (m_empty != null) {
            m_empty.SetActive(size <= 0);
        }
    }
}
