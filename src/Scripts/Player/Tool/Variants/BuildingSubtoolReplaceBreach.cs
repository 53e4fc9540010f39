/*
 * Lets a player repair a wrecked grid module, meaning one that carries a DestroyedModule
 * component, using a breach replacement item. The client accepts only targets whose exterior
 * direction and size match the chosen variant's preview module. It checks that the inventory holds
 * enough items, then sends a networked command. The command handler checks distance, free area and
 * build permission again, removes child subparts, takes the items and destroys the wrecked
 * module's object.
 */
using Rock.Networking;
using UnityEngine;
using UnityEngine.Networking;

public class BuildingSubtoolReplaceBreach : BuildingSubtoolExterior
{
    /// <summary>
    /// Sends the module's network identity and the repair item, then runs OnCmdRepairModule with
    /// them.
    /// </summary>
    private static readonly CommandCall<BuildingSubtoolReplaceBreach, NetworkIdentity, BreachReplacementItemDefinition>
        m_cmdReplace =
            new CommandCall<BuildingSubtoolReplaceBreach, NetworkIdentity,
                BreachReplacementItemDefinition>((comp, data) => comp.OnCmdRepairModule(data.Item1, data.Item2));

    public override GameObject GetPrefab(ItemVariant item)
    {
        // The cast gives null for any other item type, so those items have no preview prefab.
        if (!(item.Item as BreachReplacementItemDefinition)) return null;

        return (item.Item as BreachReplacementItemDefinition).PreviewModules[item.VariantIndex].gameObject;
    }

    public override bool IsSelectable(GameObject target, ItemVariant item)
    {
        GridModule module;
        if (!target.TryGetComponentSafe(out module) || !IsValidTarget(target, true) || !HandlesModule(module))
            return false;

        if (!(item.Item as BreachReplacementItemDefinition))
            return false;

        var prefabModule = ((BreachReplacementItemDefinition)item.Item).PreviewModules[item.VariantIndex];
        // Both exterior direction and size must match, so the replacement fills the same
        // footprint.
        return prefabModule.ExteriorDirection == module.ExteriorDirection && prefabModule.Size == module.Size;
    }

    public override bool IsPlaceable(ItemVariant item)
    {
        GameObject prefab = GetPrefab(item);
        // A variant whose preview prefab is itself a destroyed module cannot be placed.
        return prefab != null && !prefab.TryGetComponentSafe<DestroyedModule>();
    }

    public override bool IsValidTarget(GameObject target, bool forPlacement)
    {
        // The IsDamaged test applies only when forPlacement is true.
        return target.TryGetComponentSafe(out GridModule module) && (!forPlacement || !IsDamaged(module)) &&
               HandlesModule(module) && CanBuildInside(module.Container);
    }

    protected override bool HandlesModule(GridModule module)
    {
        return base.HandlesModule(module) && module.TryGetComponentSafe<DestroyedModule>() != null;
    }

    public override void BuildModule(GridModule prefab, GridModule moduleToReplace, GridPlacement placement,
        Transform parent)
    {
        // The count is checked here before sending, and the handler checks it again through
        // TryRemove.
        int cost = GetRepairCost(moduleToReplace);
        if (Inventory.Contains(PlacementItem.Item, cost))
            m_cmdReplace.CallCommand(this, moduleToReplace.netIdentity,
                PlacementItem.Item as BreachReplacementItemDefinition);
        else
            HudNotifications.Add("CannotRepairMissingItems", cost);
    }

    public override void HandleRemoval()
    {
    }

    private int GetRepairCost(GridModule module)
    {
        // A module count of 0 still costs 1 item, and a count of 3 costs 3.
        return System.Math.Max(module.ModuleCount, 1);
    }

    private void OnCmdRepairModule(NetworkIdentity moduleObject, BreachReplacementItemDefinition repairItem)
    {
        if (!moduleObject.TryGetComponentSafe(out DestroyedModule destroyedModule) ||
            !moduleObject.TryGetComponentSafe(out GridModule module))
            return;

        if (!ValidateDistance(module))
            return;

        var placement = new GridPlacement(module.transform);
        var bounds = placement.CalculateBounds(module.Size);
        // The read-only checks run before RemoveChildSubparts, so a failed check leaves the
        // subparts in place.
        if (!IsAreaEmpty(module.Container, bounds) || !CanBuildInside(module.Container) ||
            !RemoveChildSubparts(destroyedModule.gameObject)) return;

        int cost = GetRepairCost(module);
        if (!Inventory.TryRemove(repairItem, cost)) return;

        Destroy(moduleObject.gameObject);
    }
}
