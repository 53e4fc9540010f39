using UnityEngine;

/// <summary>Which items a panel or a filter accepts: those listed and those of the listed categories.</summary>
[CreateAssetMenu(menuName = "Items/Item Filter")]
public class ItemFilterAsset : ScriptableObject
{
    [SerializeField] private ItemCategory[] m_categories = EmptyArray<ItemCategory>.Value;
    [SerializeField] private ItemDefinition[] m_items = EmptyArray<ItemDefinition>.Value;

    public ItemCategory[] Categories => m_categories;
    public ItemDefinition[] Items => m_items;

    public virtual bool Includes(ItemDefinition value)
    {
        return value != null && (m_items.Contains(value) || m_categories.Contains(value.Category));
    }
}
