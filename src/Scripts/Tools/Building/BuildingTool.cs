using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tool which builds the drillship: places the selected module item with the subtool that handles it
/// (<see cref="PlacementTool"/>) and removes the aimed module while the alternative fire is held.
/// </summary>
public class BuildingTool : Tool
{
    [SerializeField, Tooltip("Maximum distance of the aimed module from the user")]
    private float m_buildRadius = 10f;

    [SerializeField, Tooltip("How long the alternative fire is held to remove a module (seconds)")]
    private float m_removalDuration = 1f;

    private BuildingSubtoolGridModule[] m_subtools;
    private ItemVariant m_selectedItem;
    private GameObject m_target;
    private float? m_removalProgress;

    private static readonly List<ItemVariant> m_tmpItems = new List<ItemVariant>(32);

    public float BuildRadius => m_buildRadius;

    public float RemovalDuration => m_removalDuration;

    /// <summary>Module aimed at within the build radius, null when there is none.</summary>
    public GameObject Target => m_target;

    /// <summary>Progress of the removal of the aimed module (0 to 1), null when nothing is being removed.</summary>
    public float? RemovalProgress
    {
        get => m_removalProgress;
        internal set => m_removalProgress = value;
    }

    public ItemVariant SelectedItem => m_selectedItem;

    public ArrayReader<BuildingSubtoolGridModule> Subtools => m_subtools ??= GetComponentsInChildren<BuildingSubtoolGridModule>(true);

    /// <summary>Subtool which places the selected item, null when no item is selected.</summary>
    public BuildingSubtoolGridModule PlacementTool => FindSubtool(m_selectedItem);

    /// <summary>Items taken from and returned to when building: the user's inventory, endless with the dev setting.</summary>
    public BuildingInventory Inventory => DevSettings.Instance.InfiniteBuilding ? BuildingInventory.Infinite : new BuildingInventory(User.Inventory as Inventory);

    public bool HasInput => Input != null && Input.HasInput;

    public bool HasFireInput => Input != null && Input.HasFireInput;

    public PhysicsScene Physics => gameObject.scene.GetPhysicsScene();

    public BuildingSubtoolGridModule FindSubtool(ItemVariant item)
    {
        if (item.Item != null)
        {
            foreach (var subtool in Subtools)
            {
                if (subtool.IsPlaceable(item))
                    return subtool;
            }
        }
        return null;
    }

    /// <summary>True when a subtool can place the item at the target (or anywhere, with a null target).</summary>
    public bool IsSelectable(ItemVariant item, GameObject target)
    {
        var subtool = FindSubtool(item);
        return subtool != null && subtool.IsSelectable(target, item);
    }

    /// <summary>Item variants in the user's inventory which a subtool can place.</summary>
    public void GetItems(List<ItemVariant> result)
    {
        if (!(User.Inventory is Inventory inventory))
            return;

        for (int i = 0; i < inventory.SlotCount; i++)
        {
            if (inventory.TryGetSlot(i, out var slot) && slot.Amount > 0 && slot.Item != null)
            {
                foreach (ItemVariant variant in slot.Item.GetVariants())
                {
                    if (!result.Contains(variant) && FindSubtool(variant) != null)
                        result.Add(variant);
                }
            }
        }
    }

    public bool Raycast(out GameObject hit)
    {
        var ray = User.AimingRay;
        if (Physics.Raycast(ray.origin, ray.direction, out RaycastHit info, m_buildRadius, Layers.MaskToolRaycast, QueryTriggerInteraction.Ignore))
        {
            hit = info.collider.gameObject;
            return true;
        }

        hit = null;
        return false;
    }

    private void Update()
    {
        if (!IsLocallyActive)
        {
            m_target = null;
            m_removalProgress = null;
            foreach (var subtool in Subtools)
                subtool.ClearPreview();
            return;
        }

        m_target = Raycast(out var hit) && hit.TryGetComponentInParent(out GridModule module) ? module.gameObject : null;
        UpdateSelection();

        var placementTool = PlacementTool;
        foreach (var subtool in Subtools)
            subtool.HandlePlacement(m_target);

        var remover = placementTool != null && placementTool.RemovalTarget != null ? placementTool : null;
        foreach (var subtool in Subtools)
        {
            if (remover == null && subtool.RemovalTarget != null)
                remover = subtool;
        }

        if (remover != null)
            remover.HandleRemoval();
        else
            m_removalProgress = null;
    }

    // Keeps an available item selected; the player's select input steps through the items selectable at the target.
    private void UpdateSelection()
    {
        using (m_tmpItems.Temporary())
        {
            GetItems(m_tmpItems);
            int index = m_tmpItems.IndexOf(m_selectedItem);
            if (index < 0)
            {
                m_selectedItem = m_tmpItems.Count > 0 ? m_tmpItems[0] : default;
                return;
            }

            if (HasInput && User.TryGetComponent(out PlayerInputBuildTool input) && input.SelectItem != null && input.SelectItem.action.triggered)
            {
                int step = input.SelectItem.action.ReadValue<float>() < 0 ? -1 : 1;
                for (int i = 1; i < m_tmpItems.Count; i++)
                {
                    var item = m_tmpItems[MathUtil.Mod(index + i * step, m_tmpItems.Count)];
                    if (IsSelectable(item, m_target))
                    {
                        m_selectedItem = item;
                        break;
                    }
                }
            }
        }
    }
}
