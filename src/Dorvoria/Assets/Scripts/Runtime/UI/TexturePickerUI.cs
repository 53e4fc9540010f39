/*
 * A picker for decal textures grouped by category tabs. Show activates the panel and loads every
 * DecalResource whose Resource is a Texture2D, sorting decals and categories. It then opens the
 * category of the current value, or else the last selected category, or else the first. m_tabs
 * builds the tabs from m_categories, and m_container shows one child per decal of the selected
 * category, with a scaled preview and a selection marker. SetTexture maps a clicked child's
 * sibling index back to its decal and hands it to the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TexturePickerUI : MonoBehaviour, IComparer<DecalCategory>, IComparer<DecalResource>
{
    #region Fields
    [NotNull, SerializeField]
    private RectTransform m_container;
    [SerializeField]
    private GenericItemCollection<DecalCategory> m_tabs;
    /// <summary>
    /// Set by Show and cleared in OnDisable, so a hidden picker reports nothing.
    /// </summary>
    private Action<ResourceDefinition> m_callback;
    private ResourceDefinition m_selection;
    private List<DecalResource> m_texures = new List<DecalResource>();
    private List<DecalCategory> m_categories = new List<DecalCategory>();
    /// <summary>
    /// The selected category's decals in sorted order. Child i of m_container shows entry i.
    /// </summary>
    private List<DecalResource> m_selectedCategoryDecals = new List<DecalResource>();
    private DecalCategory m_selectedCategory;
    #endregion

    #region MonoBehaviour
    void Awake()
    {
        // m_tabs calls SetTabData for each tab it fills.
        m_tabs.UpdateHandler = SetTabData;
    }
    void OnDisable()
    {
        m_callback = null;
    }
    #endregion

    #region Public
    public void Show(ResourceDefinition current, Action<ResourceDefinition> callback)
    {
        gameObject.SetActive(true);
        m_callback = callback;
        LoadData();
        m_selection = current;
        // When the current value isn't a decal, the category chosen in an earlier Show is kept.
        var category = current.TryCast(out DecalResource decal) ? decal.Category : m_selectedCategory;
        category = category ?? m_categories.At(0);
        // Forced, because the lists were just reloaded even if the category hasn't changed.
        SelectCategory(category, true);
    }
    public void Close()
    {
        gameObject.SetActive(false);
    }
    public void OnTabChanged(Toggle sender)
    {
        // Only the toggle turning on selects a category. Turning off is ignored.
        if (sender.isOn) SelectCategory(FindCategory(sender) ?? m_categories.At(0));
    }
    private DecalCategory FindCategory(Toggle sender)
    {
        // Tab element i matches category i, because RefreshTabUI fills the tabs from m_categories
        // in order.
        for (int i = m_tabs.Storage.Elements.Count - 1; i >= 0; i--)
            foreach (var component in m_tabs.Storage.Elements[i].Components)
                if (component == sender as Component) return m_categories.At(i);
        return null;
    }
    public void SetTexture(RectTransform sender)
    {
        // Relies on m_container's children being exactly the decal items, in list order.
        var index = sender.GetSiblingIndex();
        // m_selection and the panel stay as they are. What happens next is up to the callback.
        m_callback?.Invoke(m_selectedCategoryDecals.At(index));
    }
    #endregion

    #region Privates
    private void RefreshTabUI()
    {
        m_tabs.SetData(m_categories.GetEnumerator());
    }
    private void SetTabData(GenericItemElement component, DecalCategory data)
    {
        component.SetText(data.Name);
        if (component.TryGet(out Toggle toggle))
            toggle.SetIsOnWithoutNotify(data == m_selectedCategory);
    }
    private void SelectCategory(DecalCategory category, bool force = false)
    {
        if (m_selectedCategory != category | force)
        {
            m_selectedCategory = category;
            m_selectedCategoryDecals.Clear();
            // m_texures is already sorted, so the filtered list keeps that order.
            foreach (var decal in m_texures)
                if (decal.Category == m_selectedCategory) m_selectedCategoryDecals.Add(decal);
            RefreshTabUI();
            RefreshTextureUI();
        }
    }
    private void RefreshTextureUI()
    {
        // The loop below reads children 0 to Count-1 of m_container.
        TemplateCollection.Ensure(m_container.gameObject, null, m_selectedCategoryDecals.Count, HideFlags.DontSave);

        for (int i = 0; i < m_selectedCategoryDecals.Count; i++)
        {
            var texture = m_selectedCategoryDecals[i];
            var child = m_container.GetChild(i);
            // A child's first child is the selection marker, active only for the decal passed to
            // Show.
            child.GetChild(0).gameObject.SetActive(m_selection == texture);
            var icon = child.GetComponentInChildren<RawImage>();
            var tex = texture ? texture.Resource as Texture2D : null;
            var scale = Vector3.one;
            if (tex != null)
            {
                // Keeps the aspect ratio, with the longer side at full scale. A 256x128 texture
                // scales to x 1, y 0.5.
                scale.x = tex.width < tex.height ? (float)tex.width / tex.height : 1f;
                scale.y = tex.height < tex.width ? (float)tex.height / tex.width : 1f;
            }
            icon.texture = tex;
            icon.rectTransform.localScale = scale;
        }
    }
    private void LoadData()
    {
        m_texures.Clear();
        m_categories.Clear();
        foreach (var def in RuntimeAssetDatabase.Get<DecalResource>())
        {
            // Only texture resources are kept, and each category is added once.
            if (def.Resource.TryCast(out Texture2D _))
            {
                if (!m_categories.Contains(def.Category)) m_categories.Add(def.Category);
                m_texures.Add(def);
            }
        }
        m_texures.Sort(this);
        m_categories.Sort(this);
    }
    #endregion

    #region Sorting
    int IComparer<DecalResource>.Compare(DecalResource x, DecalResource y)
    {
        // Decals are ordered by their category's order, then by SortOrder, then by asset name.
        int cmp = ((IComparer<DecalCategory>)this).Compare(x.Category, y.Category);
        if (cmp != 0) return cmp;

        cmp = x.SortOrder.CompareTo(y.SortOrder);
        if (cmp != 0) return cmp;

        return x.name.CompareTo(y.name);
    }
    int IComparer<DecalCategory>.Compare(DecalCategory x, DecalCategory y)
    {
        // Categories are ordered by SortOrder, then by Name.
        int cmp = x.SortOrder.CompareTo(y.SortOrder);
        if (cmp != 0) return cmp;

        return x.Name.CompareTo(y.Name);
    }
    #endregion
}
