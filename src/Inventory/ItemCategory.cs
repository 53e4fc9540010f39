/*
 * A category asset holding display data and two sort keys, one for inventory order and one for
 * recipe tab order.
 */
using UnityEngine;

/// <summary>Category of items: inventory filters, recipe tabs and sorting.</summary>
[CreateAssetMenu(menuName = "Items/Item Category")]
public class ItemCategory : Definition
{
    [SerializeField] private string m_name;
    [SerializeField, TextArea] private string m_description;
    [SerializeField] private Sprite m_icon;
    [SerializeField, Tooltip("Order in inventories")] private int m_sortOrder;
    [SerializeField, Tooltip("Order of the recipe tabs")] private int m_productionSortOrder;

    /// <summary>
    /// An unset or empty display name falls back to the asset's own object name, so a category
    /// never shows a blank name.
    /// </summary>
    public string Name => string.IsNullOrEmpty(m_name) ? name : m_name;
    public string Description => m_description;
    public Sprite Icon => m_icon;
    public int SortOrder => m_sortOrder;
    public int ProductionSortOrder => m_productionSortOrder;
}
