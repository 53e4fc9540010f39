using System.Text;
using UnityEngine;

/// <summary>Definition of an item: its texts, icon, stack size, stats and the prefabs of its variants.</summary>
[CreateAssetMenu(menuName = "Items/Item")]
public class ItemDefinition : Definition
{
    [SerializeField] private string m_name;
    [SerializeField, TextArea] private string m_description;
    [SerializeField] private Sprite m_icon;
    [SerializeField] private ItemCategory m_category;
    [SerializeField, Tooltip("Sorting order within inventories")] private int m_order;
    [SerializeField, Min(1)] private int m_maxStack = 1;
    [SerializeField, Tooltip("Help page opened for the item")] private string m_helpPageId;
    [SerializeField, Tooltip("Disabled items are left out of the build")] private bool m_enabledInBuild = true;
    [SerializeField, Tooltip("Stats of the item"), PropertyType(typeof(ItemStat))] private PropertySet m_stats;

    [Tooltip("Prefab variants of the item, the first is the default")]
    public ItemObject[] Prefabs = EmptyArray<ItemObject>.Value;

    private PropertySet m_allStats;

    public string Name => string.IsNullOrEmpty(m_name) ? name : m_name;
    public string Description => m_description;
    public Sprite Icon => m_icon;
    public ItemCategory Category => m_category;
    public int Order => m_order;
    public int MaxStack => Mathf.Max(1, m_maxStack);
    public string HelpPageId => m_helpPageId;
    public bool EnabledInBuild => m_enabledInBuild;
    public virtual int VariantCount => Prefabs != null ? Prefabs.Length : 0;

    /// <summary>The stats of the item and of its default prefab's components, gathered once.</summary>
    public PropertySet Stats
    {
        get
        {
            if (m_allStats == null)
            {
                m_allStats = new PropertySet(8);
                GetStats(m_allStats);
            }
            return m_allStats;
        }
    }

    public Sprite GetIcon() => m_icon;

    public virtual void GetStats(PropertySet result)
    {
        if (m_stats != null)
            foreach (var stat in m_stats.Items)
                result.Set(stat);
        if (VariantCount > 0 && Prefabs[0] != null)
            foreach (var provider in Prefabs[0].GetComponentsInChildren<IStatsProvider>(true))
                provider.GetStats(result);
    }

    public ComponentFilterIterator<T> GetPrefabs<T>() where T : Component => new ComponentFilterIterator<T>(Prefabs);

    public T GetPrefab<T>(int variantIndex) where T : Component
    {
        T result = null;
        if (variantIndex >= 0 && variantIndex < VariantCount && Prefabs[variantIndex] != null)
            Prefabs[variantIndex].TryGetComponent(out result);
        return result;
    }

    public bool TryGetPrefab<T>(string variantKey, out T prefab) where T : Component
    {
        int index = GetVariantIndex(variantKey);
        prefab = GetPrefab<T>(index);
        return prefab != null;
    }

    /// <summary>The prefab of the variant, else the first prefab with the component.</summary>
    public T GetPrefabOrDefault<T>(string variantKey) where T : Component
    {
        if (TryGetPrefab(variantKey, out T prefab))
            return prefab;
        var prefabs = GetPrefabs<T>();
        return prefabs.MoveNext() ? prefabs.Current : null;
    }

    public bool TryGetVariant(string variantKey, out ItemVariant variant)
    {
        int index = GetVariantIndex(variantKey);
        variant = index >= 0 ? new ItemVariant { Item = this, VariantIndex = index } : default;
        return index >= 0;
    }

    public int GetVariantIndex(string variantKey)
    {
        for (int i = 0; i < VariantCount; i++)
        {
            if (Prefabs[i] != null && string.Equals(Prefabs[i].VariantKey ?? string.Empty, variantKey ?? string.Empty, System.StringComparison.OrdinalIgnoreCase))
                return i;
        }
        return -1;
    }

    /// <summary>Path of the asset in the editor's project; the player has none.</summary>
    public string GetAssetPath() => null;

    public string FormatTooltip(RichTextStyles styles)
    {
        var result = new StringBuilder(128);
        FormatTooltip(result, styles != null ? styles.Styles : null, 1, PropertySetReader.EmptySet);
        return result.ToString();
    }

    /// <summary>Writes the name (with the amount), the description and the visible stats, the slot's own stats first.</summary>
    public void FormatTooltip(StringBuilder result, ListReader<RichTextStyle> styles, int amount, PropertySetReader stats)
    {
        var writer = new RichTextWriter(0) { Text = result, Styles = styles };
        writer.AppendString("Title", Name);
        if (amount > 1)
            writer.Text.Append(" x").Append(amount);
        if (!string.IsNullOrEmpty(Description))
        {
            writer.Text.AppendLine();
            writer.AppendString("Text", Description);
        }
        writer.CurrentStyle = "Text";
        foreach (var stat in stats.Items)
            WriteStat(writer, stat);
        foreach (var stat in Stats.Items)
        {
            if (!stats.Contains(stat.Property))
                WriteStat(writer, stat);
        }
        writer.CloseTags();
    }

    private static void WriteStat(RichTextWriter writer, PropertyItem stat)
    {
        if (stat.Property == null || stat.Property.IsInternal)
            return;
        writer.Text.AppendLine().Append(stat.Property.Name).Append(": ");
        stat.Property.Format(stat.PropertyValue, null, writer.Text);
    }

    public override string ToString() => Name;
}

/// <summary>One prefab variant of an item.</summary>
[System.Serializable]
public struct ItemVariant : System.IEquatable<ItemVariant>
{
    public ItemDefinition Item;
    public int VariantIndex;

    public ItemObject Prefab => Item != null ? Item.GetPrefab<ItemObject>(VariantIndex) : null;

    /// <summary>Key of the variant's prefab (saved games refer to the variant by it).</summary>
    public string Key => Prefab != null ? Prefab.VariantKey : null;

    public bool TryGetPrefab<T>(out T prefab) where T : Component
    {
        prefab = Item != null ? Item.GetPrefab<T>(VariantIndex) : null;
        return prefab != null;
    }

    public bool Equals(ItemVariant other) => Item == other.Item && VariantIndex == other.VariantIndex;
    public override bool Equals(object obj) => obj is ItemVariant other && Equals(other);
    public override int GetHashCode() => (Item != null ? Item.GetHashCode() : 0) * 31 + VariantIndex;
    public static bool operator ==(ItemVariant a, ItemVariant b) => a.Equals(b);
    public static bool operator !=(ItemVariant a, ItemVariant b) => !a.Equals(b);
}
