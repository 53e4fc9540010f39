/*
 * Previews and places modules on the outside of a building grid. HandlePlacement runs the main
 * path: it restores renderers hidden on the last call, works out where the held item would sit
 * over the targeted exterior module, tints a ghost preview, and builds the module or starts a
 * repair on fire input. Renderers hidden under the preview are kept in m_hiddenObjects until they
 * are restored, either by the next HandlePlacement or when the preview item becomes empty. When a
 * repair tool is assigned, repair kits are also accepted, and Update stops a running repair once
 * this tool or item is no longer in use.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuildingSubtoolExterior : BuildingSubtoolGridModule
{
    [SerializeField] private BuildingSubtoolRepair m_repairTool;

    /// <summary>
    /// Records only renderers this tool switched off, so restoring them never turns on a renderer
    /// that was already disabled.
    /// </summary>
    private List<Renderer> m_hiddenObjects = new(64);
    /// <summary>
    /// These scratch lists are static, so every instance shares them; they are used only inside a
    /// Temporary() using block.
    /// </summary>
    private static List<GridModule> m_tmpModules = new(8);
    private static List<Renderer> m_tmpRenderers = new(64);

    public override bool IsSelectable(GameObject target, ItemVariant item)
    {
        var validTarget = IsValidTarget(target, true, out GridModule module);
        // The repair-kit check comes first because validTarget requires a default module, while a
        // damaged module worth repairing may not be one.
        if (m_repairTool != null && item.Item is RepairKitItemDefinition && module != null && !module.IsInteriorModule && module.TryGetComponent(out Health health) && health.IsDamaged)
        {
            return true;
        }

        // If validTarget is true, module is non-null, because IsValidTarget returns true only
        // after TryGetComponentSafe has found a module.
        return validTarget && item.TryGetPrefab(out GridModule gridModule) && gridModule.ExteriorDirection == module.ExteriorDirection;
    }

    public override bool IsValidTarget(GameObject target, bool forPlacement)
    {
        return IsValidTarget(target, forPlacement, out _);
    }

    /// <summary>
    /// Can the given item be placed with this tool? Repair kits are accepted as well when a repair tool is assigned.
    /// </summary>
    public override bool IsPlaceable(ItemVariant item)
    {
        // && binds tighter than ||, so this reads as (repair tool assigned and item is a repair
        // kit) or the base rule.
        return m_repairTool != null && item.Item is RepairKitItemDefinition || base.IsPlaceable(item);
    }

    protected bool IsValidTarget(GameObject target, bool forPlacement, out GridModule targetModule)
    {
        if (!target.TryGetComponentSafe(out targetModule))
        {
            return false;
        }

        if (!HandlesModule(targetModule))
        {
            return false;
        }

        if (forPlacement)
        {
            // Placement may only replace a default module, while non-placement queries accept any
            // exterior module.
            if (!targetModule.IsDefaultModule)
            {
                return false;
            }
        }

        return CanBuildInside(targetModule.Container);
    }

    protected override bool HandlesModule(GridModule module)
    {
        return !module.IsInteriorModule;
    }

    protected override void OnPreviewItemChanging(ItemVariant newPreviewItem)
    {
        // An empty item means no new preview will hide anything, so the renderers hidden for the
        // old preview are shown again.
        if (newPreviewItem.Item == null)
        {
            RestoreHiddenObjects();
        }

        base.OnPreviewItemChanging(newPreviewItem);
    }

    public override void HandlePlacement(GameObject targetObj)
    {
        base.HandlePlacement(targetObj);

        // Showing last call's hidden renderers before recomputing keeps the hidden set matched to
        // the current preview only.
        RestoreHiddenObjects();

        GridModule targetModule = RemovalTarget.TryGetComponentSafe<GridModule>();
        GridModule prefabModule = GetPrefab(PlacementItem).TryGetComponentSafe<GridModule>();

        var validPlacement = false;
        if (Preview != null)
        {
            // The target must be an exterior module that is either a default slot or upgradable to
            // the prefab; otherwise the preview is hidden and validPlacement stays false.
            if (targetModule != null && !targetModule.IsInteriorModule && (targetModule.IsDefaultModule || targetModule.CanUpgrade(prefabModule)))
            {
                Preview.SetLayerRecursive(Layers.Ghost);
                Preview.SetActive(true);

                Color previewColor = PreviewColorFail;
                if (SetPreviewPlacement(Preview, prefabModule, targetModule, Tool.User.gameObject))
                {
                    HideOverlappingObjects(Preview, prefabModule, targetModule);
                    // The fail colour is used when the position check fails, the missing-module
                    // colour when the position is valid but the inventory lacks the item.
                    validPlacement = Inventory.Contains(PlacementItem.Item);
                    previewColor = validPlacement ? PreviewColorDefault : PreviewColorMissingModule;
                }

                // move the preview slightly towards the tool
                Preview.transform.position -= Vector3.Normalize(Preview.transform.position - Tool.transform.position) * 0.02f;
                SetPreviewColor(Preview, previewColor);
            }
            else
            {
                Preview.SetActive(false);
            }
        }

        if (Tool.HasFireInput && Tool.Input.Fire.triggered)
        {
            if (validPlacement)
            {
                // A repair is tried only when a build is not possible, so a valid placement always
                // takes priority.
                BuildModule(prefabModule, targetModule, new GridPlacement(Preview.transform), Preview.transform.parent);
            }
            else if (m_repairTool != null && PlacementItem.Item is RepairKitItemDefinition repairKit && TryGetRepairTarget(targetObj, out Health health) && health.IsDamaged)
            {
                m_repairTool.StartRepairing(health, repairKit);
            }
        }
    }

    private bool TryGetRepairTarget(GameObject targetObj, out Health health)
    {
        // Health is looked up on the target first, and then on the subpart held by a SubpartSlot.
        if (targetObj.TryGetComponentSafe(out health))
        {
            return true;
        }

        // repair subpart through subpart slot
        if (targetObj.TryGetComponentSafe<SubpartSlot>(out var subpartSlot))
        {
            return subpartSlot.Subpart.TryGetComponentSafe(out health);
        }

        health = null;
        return false;
    }

    private void Update()
    {
        // Only the authoritative instance stops repairs.
        if (netIdentity.hasAuthority)
        {
            if (m_repairTool != null && m_repairTool.IsRepairing)
            {
                // stop repairing when the selected tool is no longer this tool or
                // if the selected tool is this tool but the item is not a repair kit
                if (Tool.PlacementTool != this || !(PlacementItem.Item is RepairKitItemDefinition))
                {
                    m_repairTool.StopRepairing();
                }
            }
        }
    }

    private void HideOverlappingObjects(GameObject preview, GridModule prefab, GridModule target)
    {
        if (target != null)
        {
            // hide target
            HideHierarchy(target.gameObject);
        }

        // hide objects completely covered by preview
        if (preview != null)
        {
            // Snap gives the prefab's size and half offset at the preview's transform; the
            // container then lists the modules in that area, and only default ones are hidden.
            GridModule.Snap(prefab, preview.transform, out Vector3I size, out Vector3I halfOffset);

            using (m_tmpModules.Temporary())
            {
                preview.transform.parent.GetComponentInChildren<GridContainer>().GetModules(size, halfOffset, m_tmpModules);
                foreach (GridModule module in m_tmpModules)
                {
                    if (module.IsDefaultModule)
                    {
                        HideHierarchy(module.gameObject);
                    }
                }
            }
        }
    }

    private void HideHierarchy(GameObject obj)
    {
        using (m_tmpRenderers.Temporary())
        {
            // The list overload of GetComponentsInChildren fills m_tmpRenderers with the renderers
            // of obj and its children.
            obj.GetComponentsInChildren(m_tmpRenderers);
            foreach (Renderer renderer in m_tmpRenderers)
            {
                if (renderer.enabled)
                {
                    renderer.enabled = false;
                    m_hiddenObjects.Add(renderer);
                }
            }
        }
    }

    private void RestoreHiddenObjects()
    {
        foreach (Renderer renderer in m_hiddenObjects)
        {
            // A renderer may have been destroyed since it was hidden; Unity's null check skips it.
            if (renderer != null)
            {
                renderer.enabled = true;
            }
        }

        m_hiddenObjects.Clear();
    }

    /// <summary>
    /// Every check only clears canBuild without returning early, so the preview is still positioned
    /// and rotated when building is not allowed.
    /// </summary>
    private static bool SetPreviewPlacement(GameObject preview, GridModule prefab, GridModule target, GameObject user)
    {
        GridContainer containerRef = target.transform.parent.GetComponent<GridContainer>();
        Quaternion rotationInv = Quaternion.Inverse(target.transform.localRotation);
        Vector3 localPosition = target.transform.localPosition;

        var canBuild = true;
        if (!CanBuildInside(containerRef, user))
        {
            canBuild = false;
        }

        if (target.ExteriorDirection != prefab.ExteriorDirection ||
            target.ExteriorDirection != prefab.ExteriorDirection)
        {
            canBuild = false;
        }

        // Shifts the position along the target's inverse rotation by an offset built from the
        // prefab and target sizes and rounded to whole units; Max with One keeps the divisor from
        // being zero.
        localPosition += (Vector3)Vector3I.Round(rotationInv * (Vector3)(-(Vector3I)(prefab.Size / Vector3I.Max(Vector3I.One, target.Size) * 0.5f) * target.Size) * 0.5f);

        Vector3I previewSize = Vector3I.Round(rotationInv * (Vector3)prefab.Size);
        AxisFlags previewNormal = prefab.ExteriorDirection.Rotate(target.transform.localRotation);
        // AlignExteriorModule may adjust localPosition through ref to fit the container along the
        // rotated exterior normal, and returns false when it cannot.
        if (!GridModule.AlignExteriorModule(ref localPosition, previewSize, containerRef.Size, previewNormal))
        {
            canBuild = false;
        }

        // The area query takes the local position doubled and rounded; an occupied area is still
        // allowed when the target can be upgraded to the prefab.
        if (!containerRef.IsAreaEmpty(Vector3I.Round(localPosition * 2), previewSize, true, false))
        {
            if (!target.CanUpgrade(prefab))
            {
                canBuild = false;
            }
        }

        preview.transform.localRotation = target.transform.localRotation;
        preview.transform.localPosition = localPosition;
        // With worldPositionStays false, the local rotation and position set above keep their
        // values under the target's parent.
        preview.transform.SetParent(target.transform.parent, false);
        return canBuild;
    }
}
