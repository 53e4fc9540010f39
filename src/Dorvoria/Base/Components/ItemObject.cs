/*
 * Defines the base component for an item's prefab variant and a struct iterator that filters a
 * list of such prefabs by type. An ItemObject links to its ItemDefinition through Item and
 * VariantKey, and falls back to the definition's name and icon when the variant does not set its
 * own. It answers help and details-UI queries, and it localizes VariantName when it wakes up. The
 * iterator walks an ArrayReader<ItemObject> and yields only the entries of type T; its helper
 * queries each run on a copy of the struct.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityObject = UnityEngine.Object;

/// <summary>
/// Component for gameobject which is an item prefab variant.
/// </summary>
[DisallowMultipleComponent]
public abstract class ItemObject : NetworkBehaviour, IHelpProvider, IDetailsUiProvider, ILocalizable
{
    [NotNullOrBase]
    [Tooltip("Item")]
    public ItemDefinition Item;

    /// <summary>
    /// TryGetVariant and IsItemVariantValid use this key to look up this variant in Item.
    /// </summary>
    [Tooltip("Name of the prefab variant. Must be unique within item, used in saves")]
    public string VariantKey = string.Empty;

    [Tooltip("Override name for the item variant, can be null")]
    [LocalizedStringFormat("itemPrefab.{0}", "Override name for item prefab variant: {0}")]
    public LocalizedString VariantName = LocalizedString.Empty;

    [Tooltip("Override icon for the item variant, can be null")]
    public Sprite VariantIcon;

    [Tooltip("Custom details UI")]
    public DetailsUiProvider OverrideDetailsUi;

    #region Properties

    /// <summary>
    /// A variant name with text wins; otherwise the item's name is used, and the result is null
    /// when no Item is assigned.
    /// </summary>
    public string Name => VariantName.HasText ? VariantName : Item == null ? null : Item.Name;

    public Sprite Icon => VariantIcon != null ? VariantIcon : Item == null ? null : Item.Icon;

    #endregion

    /// <summary>The variant of the item this object is.</summary>
    public bool TryGetVariant(out ItemVariant variant)
    {
        variant = default;
        // Reports false without calling Item when no item is assigned, and variant stays at its
        // default.
        return Item != null && Item.TryGetVariant(VariantKey, out variant);
    }

    #region IHelpProvider

    string IHelpProvider.HelpCommand => Item == null ? null : Item.HelpPageId;

    string IHelpProvider.HelpTitle => Item == null ? null : Item.Name;

    #endregion

    #region IDetailsUiProvider

    /// <summary>
    /// When an override is set, both Prefab and Target come from it; otherwise the global
    /// ItemObjectDetailsUi prefab is paired with this component.
    /// </summary>
    DetailsUi IDetailsUiProvider.Prefab => OverrideDetailsUi != null ?
        OverrideDetailsUi.Prefab :
        GlobalConfig<ItemObjectDetailsUi>.Value;

    Component IDetailsUiProvider.Target => OverrideDetailsUi != null ?
        OverrideDetailsUi.Target :
        this;

    #endregion

    #region Validation

    /// <summary>
    /// Passes when no Item is assigned. Otherwise Item must hold a prefab under VariantKey whose
    /// exact runtime type matches this one, so a base-type or subclass entry fails.
    /// </summary>
    [Validate("ItemObject has item assigned, but variant was not found in Item.Prefabs")]
    protected bool IsItemVariantValid => Item == null ||
        Item.TryGetPrefab<ItemObject>(VariantKey, out var result) && result.GetType() == GetType();

    #endregion

    #region Messages

    protected virtual void Awake()
    {
        LocalizationManager.Localize(this);
    }

    [ContextMenu("Fix item prefab")]
    protected void FixItemPrefab()
    {
        // An invalid result implies Item is non-null. The fix runs only for a persistent
        // GameObject, so scene instances are never added to Prefabs.
        if (!IsItemVariantValid && gameObject.IsPersistent())
        {
            // The undo record is taken before Prefabs is changed, so the append can be undone.
            EditorUtils.RecordUndo(Item, "Fix item prefab");
            Item.Prefabs = ArrayHelper.Append(Item.Prefabs, this);
            EditorUtils.SetDirty(Item);
        }
    }

    #endregion

    #region ILocalizable implementation

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        // Passed by ref so the handler can replace the stored VariantName.
        handler.Process(ref VariantName);
    }

    #endregion
}

/// <summary>
/// Being a struct, every copy keeps its own index, so the query helpers below can enumerate a copy
/// without moving the caller's position.
/// </summary>
public struct ItemObjectIterator<T> : IEnumerator<T>, IEnumerable<T> where T : ItemObject
{
    private ArrayReader<ItemObject> m_prefabs;
    private T m_current;
    private int m_currentIndex;

    public ItemObjectIterator(ArrayReader<ItemObject> prefabs)
    {
        m_prefabs = prefabs;
        m_current = null;
        // Starting at -1 lets the first MoveNext step to index 0.
        m_currentIndex = -1;
    }

    object IEnumerator.Current => m_current;

    public T Current => m_current;

    public T FirstOrDefault()
    {
        var copy = this;
        while (copy.MoveNext())
            return copy.Current;

        return null;
    }

    /// <summary>
    /// Counts only matching entries. With prefabs [Subpart, other, Subpart] and T = Subpart, At(1)
    /// returns the second Subpart.
    /// </summary>
    public T At(int index, T defaultValue = null)
    {
        var copy = this;
        while (copy.MoveNext())
        {
            if (index == 0)
                return copy.Current;

            index--;
        }

        return defaultValue;
    }

    public int IndexOf(T value, IEqualityComparer<T> comparer = null)
    {
        if (comparer == null)
            comparer = EqualityComparer<T>.Default;

        var copy = this;
        var index = 0;
        while (copy.MoveNext())
        {
            // Null or non-T prefabs are skipped and not counted, so the result is a position among
            // T entries, not in the underlying array.
            if (comparer.Equals(copy.m_current, value))
                return index;

            index++;
        }

        return -1;
    }

    public bool Any()
    {
        var copy = this;
        return copy.MoveNext();
    }

    public int Count()
    {
        var copy = this;
        var result = 0;
        while (copy.MoveNext())
            result++;

        return result;
    }

    #region Enumerator

    void IDisposable.Dispose()
    {
    }

    public bool MoveNext()
    {
        // Entries that are not a T, null ones included, are passed over until a match or the end
        // is reached.
        while (++m_currentIndex < m_prefabs.Count)
        {
            if (m_prefabs[m_currentIndex] is T item)
            {
                m_current = item;
                return true;
            }
        }

        // Clears Current once the end is reached, so it reads null after the last item.
        m_current = null;
        return false;
    }

    void IEnumerator.Reset()
    {
        // Only the index is reset; Current keeps its last value until the next MoveNext.
        m_currentIndex = -1;
    }

    #endregion

    #region Interface IEnumerable<T>

    /// <summary>
    /// Returns a copy of the current state, so a foreach over it does not advance this instance.
    /// </summary>
    public ItemObjectIterator<T> GetEnumerator()
    {
        return this;
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return this;
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this;
    }

    #endregion
}
