/*
 * Draws the building tool's item toolbar and a health/armor readout for whatever the tool points
 * at, refreshing both every frame. BuildingToolbarUi fills a fixed row of BuildingToolbarItemUi
 * slots with the items that can be placed on the current target, and shows the page of that row
 * that holds the selected item. Each slot repaints its icon and selector only when its tool or
 * item changes, but re-reads health and stack amount on every Set call. The row's children are
 * created once in Awake, and UpdateToolbar depends on their order.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class BuildingToolbarItemUi : MonoBehaviour, ITemplateItem<BuildingTool, ItemVariant>
{
    [NotNull]
    [SerializeField]
    private Image m_itemIcon = default;

    [SerializeField]
    private GameObject m_selector = default;

    [NotNull]
    [SerializeField]
    private TextMeshProUGUI m_amountText = default;

    [NotNull]
    [SerializeField]
    private Image m_primaryStat = default;

    [NotNull]
    [SerializeField]
    private Sprite m_emptyItem = default;

    [SerializeField]
    private Color m_itemColor = Color.white;

    [SerializeField]
    private Color m_emptyItemColor = Color.white;

    private ItemVariant m_item;
    private BuildingTool m_tool;
    private bool m_selected;

    public ItemVariant Data => m_item;
    public BuildingTool Context => m_tool;
    public bool Selected
    {
        get => m_selected;
        set
        {
            m_selected = value;
            Refresh();
        }
    }

    /// <summary>
    /// Icon and selector work is skipped when neither the tool nor the item changed, but stats are
    /// re-read on every call because inventory health and amounts change without the item changing.
    /// </summary>
    public void Set(BuildingTool context, ItemVariant data)
    {
        if (m_tool != context || m_item != data)
        {
            m_tool = context;
            m_item = data;
            Refresh();
        }
        RefreshStats();
    }

    /// <summary>
    /// With no item, the slot shows the empty sprite and tint, and its selection is forced off so
    /// an empty slot never shows the selector.
    /// </summary>
    protected virtual void Refresh()
    {
        if (m_item.Item != null)
        {
            // A variant icon on the item's prefab wins over the item's base icon, and the base
            // icon is used when there is no prefab or it has no variant icon.
            m_itemIcon.sprite = m_item.TryGetPrefab(out ItemObject obj) && obj.VariantIcon != null ? obj.VariantIcon : m_item.Item.Icon;
            m_itemIcon.color = m_itemColor;
        }
        else
        {
            m_itemIcon.sprite = m_emptyItem;
            m_itemIcon.color = m_emptyItemColor;
        }
        m_itemIcon.DisableSpriteOptimizations();
        m_selected = (m_item.Item != null) ? m_selected : false;

        if (m_selector != null)
        {
            m_selector.SetActive(m_selected);
        }
    }

    /// <summary>
    /// With no item, both health and amount read as 0, which hides the bar and the count.
    /// </summary>
    private void RefreshStats()
    {
        float healthStat = m_item.Item != null ? m_tool.Inventory.GetHealthStat(m_item.Item) : 0;

        // The bar shows only for partly worn items: at 0 or at full health (1) it is hidden. The
        // fill colour blends from red to green, so 0.5 gives an even mix.
        m_primaryStat.gameObject.SetActive(healthStat > 0f && healthStat < 1f);
        m_primaryStat.fillAmount = healthStat;
        m_primaryStat.color = Color.Lerp(Color.red, Color.green, healthStat);


        int amount = (m_item.Item != null) ? m_tool.Inventory.GetAmount(m_item.Item) : 0;
        // Single items and empty slots show no number; only stacks of 2 or more display their
        // count.
        if (amount > 1)
        {
            m_amountText.gameObject.SetActive(true);
            m_amountText.SetTextFormat("{0}", amount);
        }
        else
        {
            m_amountText.gameObject.SetActive(false);
        }
    }
}

public class BuildingToolbarUi : ToolToolbarUi<BuildingTool>
{
    private readonly List<ItemDefinition> m_items = new List<ItemDefinition>(64);

    [NotNull]
    [SerializeField]
    private GameObject m_toolContainer = default;

    [NotNull]
    [SerializeField]
    private BuildingToolbarItemUi m_itemTemplate = default;

    [NotNull]
    [SerializeField]
    private TextMeshProUGUI m_itemName = default;

    [SerializeField]
    private LocalizedString m_emptyItemName = "No item available";

    [NotNull]
    [SerializeField]
    private GameObject m_healthContainer = default;

    [NotNull]
    [SerializeField]
    private Slider m_healthBar = default;

    [NotNull]
    [SerializeField]
    private TextMeshProUGUI m_healthText = default;

    [NotNull]
    [SerializeField]
    private GameObject m_armorContainer = default;

    [NotNull]
    [SerializeField]
    private TextMeshProUGUI m_armorText = default;

    [SerializeField]
    [Tooltip("0 = HP, 1 = MaxHP, 2 = HealthLevel")]
    private string m_healthTextFormat = "{2:P0}";

    [SerializeField]
    private int itemsInRow = 12;

    private BuildingTool m_buildingTool;
    /// <summary>
    /// These scratch lists are static, so every toolbar instance shares the same two lists.
    /// </summary>
    private static List<ItemVariant> m_tmpItems = new List<ItemVariant>();
    private static List<ItemVariant> m_tmpPossibleItems = new List<ItemVariant>();


    [NotNull]
    [SerializeField]
    private GameObject m_LeftArrow;
    [NotNull]
    [SerializeField]
    private GameObject m_RightArrow;

    private GameObject m_tmpLeftArrow;
    private GameObject m_tmpRightArrow;

    public BuildingTool BuildingTool => m_buildingTool;

    /// <summary>
    /// Builds the row as left arrow, then itemsInRow slots, then right arrow. UpdateToolbar finds
    /// slot n at child n + 1, so this order must be kept.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_tmpLeftArrow = Instantiate(m_LeftArrow, m_toolContainer.transform);
        for (int i = 0; i < itemsInRow; i++)
        {
            Instantiate(m_itemTemplate, m_toolContainer.transform);
        }
        m_tmpRightArrow = Instantiate(m_RightArrow, m_toolContainer.transform);
    }

    private void Update()
    {
        UpdateToolbar();
        UpdateHealthInfo();
    }

    protected override void SetTool(BuildingTool tool)
    {
        m_buildingTool = tool;
    }

    private void UpdateHealthInfo()
    {
        GameObject target = GetHealthHudTarget();

        // Health is taken from the target itself, or from the subpart held by a SubpartSlot on the
        // target.
        if (target.TryGetComponentSafe(out Health health) || (target.TryGetComponentSafe(out SubpartSlot slot) && slot.Subpart.TryGetComponentSafe(out health)))
        {
            m_healthContainer.SetActive(true);

            m_healthBar.value = health.Level;
            // Format arguments are the floored HP, the max HP and the level cut down to two
            // decimals, so a level of 0.876 becomes 0.87 and the default "{2:P0}" shows it as a
            // whole percentage.
            m_healthText.SetTextFormat(m_healthTextFormat, Mathf.FloorToInt(health.CurrentHP), health.MaxHP, Mathf.Floor(health.Level * 100) / 100f);
        }
        else
        {
            m_healthContainer.SetActive(false);
        }

        if (target.TryGetComponentSafe(out DrillshipObjectHealth drillHealth) && drillHealth.HasArmor)
        {
            m_armorContainer.SetActive(true);
            // Effective armor is shown as a rounded percentage, so 0.42 displays as 42.
            m_armorText.SetTextFormat("{0}", Mathf.RoundToInt(drillHealth.EffectiveArmor * 100));
        }
        else
        {
            m_armorContainer.SetActive(false);
        }
    }
    /// <summary>
    /// Every child of the container, arrows included, is hidden first. Each frame then re-enables
    /// only the slots and arrows that apply, so nothing from the last frame stays visible.
    /// </summary>
    private void UpdateToolbar()
    {
        foreach (Transform t in m_toolContainer.transform)
        {
            t.gameObject.SetActive(false);
        }

        // When there is no tool, no placement tool, or an inactive placement tool, the whole
        // toolbar stays hidden, including the item name.
        if (BuildingTool == null || BuildingTool.PlacementTool == null || !BuildingTool.PlacementTool.IsActive)
        {
            m_itemName.gameObject.SetActive(false);
            return;
        }

        m_items.Clear();
        m_items.Add(BuildingTool.SelectedItem.Item);

        if (BuildingTool.SelectedItem.Item != null)
        {
            using (m_tmpPossibleItems.Temporary())
            using (m_tmpItems.Temporary())
            {
                BuildingTool.GetItems(m_tmpItems);
                // First pass keeps the items that can be used on the current target, checked
                // against either the building tool or the placement tool.
                foreach (ItemVariant i in m_tmpItems)
                {
                    if (BuildingTool.IsSelectable(i, BuildingTool.Target) || BuildingTool.PlacementTool.IsSelectable(BuildingTool.Target, i))
                    {
                        m_tmpPossibleItems.Add(i);
                    }
                }

                // If nothing suits the target, the check runs again with no target. If that is
                // empty too, only the selected item is listed.
                if (m_tmpPossibleItems.Count == 0)
                {
                    foreach (ItemVariant i in m_tmpItems)
                    {
                        if (BuildingTool.IsSelectable(i, null) || BuildingTool.PlacementTool.IsSelectable(null, i))
                        {
                            m_tmpPossibleItems.Add(i);
                        }
                    }
                }

                if (m_tmpPossibleItems.Count == 0)
                {
                    m_tmpPossibleItems.Add(BuildingTool.SelectedItem);
                }

                // If the selected item is not among the candidates, the index is -1 and no slots
                // are filled this frame.
                int indexOfCurrentItem = m_tmpPossibleItems.IndexOf(BuildingTool.SelectedItem);

                if (indexOfCurrentItem >= 0)
                {
                    // Start index of the page holding the selection. With 12 per row and the
                    // selection at index 14, the page is 1, so slots show candidates 12 to 23.
                    int currentPage = itemsInRow * GetBuildToolbarDisplayPage(indexOfCurrentItem, itemsInRow);

                    int iterator = currentPage;
                    int dispPage = 0;
                    for (int k = currentPage; k < currentPage + itemsInRow; k++)
                    {
                        BuildingToolbarItemUi tmpItemUi = m_toolContainer.transform.GetChild(dispPage + 1).gameObject.GetComponent<BuildingToolbarItemUi>();

                        // The last page stops once the candidates run out, and its remaining slots
                        // stay hidden.
                        if (iterator >= m_tmpPossibleItems.Count)
                        {
                            break;
                        }

                        tmpItemUi.Set(BuildingTool, m_tmpPossibleItems[k]);
                        tmpItemUi.Selected = m_tmpPossibleItems[k] == BuildingTool.SelectedItem;
                        tmpItemUi.gameObject.SetActive(true);

                        m_tmpRightArrow.SetActive(k >= itemsInRow);
                        m_tmpLeftArrow.SetActive(k >= itemsInRow);

                        iterator++;
                        dispPage++;
                    }
                    // Both arrows show whenever there are at least itemsInRow candidates, whatever
                    // page is shown.
                    m_tmpLeftArrow.SetActive(m_tmpPossibleItems.Count >= itemsInRow);
                    m_tmpRightArrow.SetActive(m_tmpPossibleItems.Count >= itemsInRow);
                }
            }
        }

        if (BuildingTool.SelectedItem.Item == null)
        {
            m_itemName.text = m_emptyItemName.Text;
        }
        else if (BuildingTool.SelectedItem.TryGetPrefab(out ItemObject obj) && obj.VariantName.HasText)
        {
            // A variant name still holding the missing-localization text is localized on the spot
            // before it is displayed.
            if (obj.VariantName.Text == LocalizedString.MissingLocalizationText)
            {
                LocalizationManager.Localize(obj);
            }
            m_itemName.text = obj.VariantName;
        }
        else
        {
            m_itemName.text = BuildingTool.SelectedItem.Item.Name;
        }
        m_itemName.gameObject.SetActive(true);
    }
    /// <summary>
    /// For the non-negative indices passed here this equals integer division: index 25 with 12 per
    /// page gives page 2.
    /// </summary>
    private int GetBuildToolbarDisplayPage(int index, int maxItemsOnPage)
    {
        return (int)System.Math.Truncate(index / (float)maxItemsOnPage);
    }

    /// <summary>
    /// Uses the tool's current target, or failing that the object hit by the tool's raycast. It
    /// then climbs the parent chain to the first object with Health or SubpartSlot, so hitting a
    /// child collider still finds the damageable root. If none is found it returns the raw hit,
    /// which may be null.
    /// </summary>
    private GameObject GetHealthHudTarget()
    {
        GameObject rayTarget = BuildingTool == null ? null : BuildingTool.Target ?? (BuildingTool.Raycast(out GameObject hit) ? hit : null);

        if (rayTarget != null)
        {
            Transform current = rayTarget.transform;
            while (current != null)
            {
                if (current.TryGetComponentSafe<Health>() || current.TryGetComponentSafe<SubpartSlot>())
                {
                    return current.gameObject;
                }

                current = current.parent;
            }
        }

        return rayTarget;
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_emptyItemName);
    }
}
