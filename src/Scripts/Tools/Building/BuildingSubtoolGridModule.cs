/*
 * Previews, builds and removes grid modules for one BuildingTool. Each frame the tool calls
 * HandlePlacement on every subtool, which rebuilds the mesh-only preview when the placement item
 * changes and keeps a valid removal target, and then HandleRemoval on one subtool, which fills the
 * tool's RemovalProgress while the alternative fire is held and then sends a remove command.
 * BuildModule sends a build command whose handler, OnCmdBuild, repeats the item, crew, placement,
 * occupancy, distance and inventory checks before clearing destroyed modules and spawning the
 * prefab. OnCmdRemove rechecks the target and returns subpart items, then the module's item, to
 * the inventory. Subclasses choose which modules and targets they accept.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Part of the <see cref="BuildingTool"/> which previews, builds (through the server) and removes the grid modules of one kind.</summary>
public abstract class BuildingSubtoolGridModule : NetworkBehaviour
{
    /// <summary>
    /// Each static CommandCall routes its payload to the handler on the receiving instance; the
    /// build command carries the item, container and placement, so the prefab is looked up again
    /// from the item.
    /// </summary>
    private static readonly CommandCall<BuildingSubtoolGridModule, ItemVariant, GridContainer, GridPlacement> m_cmdBuild =
        new CommandCall<BuildingSubtoolGridModule, ItemVariant, GridContainer, GridPlacement>((comp, data) => comp.OnCmdBuild(data.Item1, data.Item2, data.Item3));

    private static readonly CommandCall<BuildingSubtoolGridModule, NetworkIdentity> m_cmdRemove =
        new CommandCall<BuildingSubtoolGridModule, NetworkIdentity>((comp, data) => comp.OnCmdRemove(data));

    /// <summary>
    /// Static scratch list shared by every subtool, taken through Temporary() inside a using block
    /// around each grid query.
    /// </summary>
    private static readonly List<GridModule> m_tmpModules = new List<GridModule>(8);

    [SerializeField] private Color m_previewColorDefault = new Color(0f, 1f, 0f, 0.5f);
    [SerializeField] private Color m_previewColorFail = new Color(1f, 0f, 0f, 0.5f);
    [SerializeField, Tooltip("Placement is valid, but the module is not in the inventory")]
    private Color m_previewColorMissingModule = new Color(1f, 0.8f, 0f, 0.5f);

    private BuildingTool m_tool;
    /// <summary>
    /// Item the current preview was built for; HandlePlacement compares it with PlacementItem each
    /// frame.
    /// </summary>
    private ItemVariant m_previewItem;
    private GameObject m_preview;
    /// <summary>
    /// Set by HandlePlacement and read by BuildingTool to choose which subtool handles removal.
    /// </summary>
    private GameObject m_removalTarget;
    /// <summary>
    /// Object whose removal progress is counting; when the aimed target differs, progress restarts
    /// from zero.
    /// </summary>
    private GameObject m_removing;

    public BuildingTool Tool => m_tool != null ? m_tool : m_tool = GetComponentInParent<BuildingTool>();

    public bool IsActive => Tool.IsLocallyActive;

    /// <summary>Item this subtool places: the tool's selected item when this is its placement tool.</summary>
    public ItemVariant PlacementItem => Tool.PlacementTool == this ? Tool.SelectedItem : default;

    public GameObject Preview => m_preview;

    /// <summary>Aimed object this subtool can remove or build over, null when there is none.</summary>
    public GameObject RemovalTarget => m_removalTarget;

    public BuildingInventory Inventory => Tool.Inventory;

    public Color PreviewColorDefault => m_previewColorDefault;
    public Color PreviewColorFail => m_previewColorFail;
    public Color PreviewColorMissingModule => m_previewColorMissingModule;

    public abstract bool IsSelectable(GameObject target, ItemVariant item);

    public abstract bool IsValidTarget(GameObject target, bool forPlacement);

    protected abstract bool HandlesModule(GridModule module);

    public virtual GameObject GetPrefab(ItemVariant item) => item.TryGetPrefab(out GridModule prefab) ? prefab.gameObject : null;

    /// <summary>
    /// BuildingTool.FindSubtool takes the first subtool for which this is true, so an item goes to
    /// the subtool whose HandlesModule accepts its prefab's GridModule.
    /// </summary>
    public virtual bool IsPlaceable(ItemVariant item) => GetPrefab(item).TryGetComponentSafe(out GridModule module) && HandlesModule(module);

    /// <summary>Called every frame while the tool is active: keeps the preview of the placement item and the removal target.</summary>
    public virtual void HandlePlacement(GameObject targetObj)
    {
        // Every subtool is called, but only the placement tool gets a non-default PlacementItem,
        // so the others drop their preview once the selection moves to another subtool.
        if (m_previewItem != PlacementItem)
            OnPreviewItemChanging(PlacementItem);

        // Targets are checked with forPlacement false; a null or rejected target clears the
        // removal target.
        m_removalTarget = targetObj != null && IsValidTarget(targetObj, false) ? targetObj : null;
    }

    /// <summary>Called every frame for the removal target: holding the alternative fire removes the module.</summary>
    public virtual void HandleRemoval()
    {
        var target = m_removalTarget;
        // Without fire input, the alternative fire held and a removable target, progress returns
        // to null, so the next hold starts from zero.
        if (!(Tool.HasFireInput && Tool.Input.AltFire.IsPerformed() && CanRemove(target)))
        {
            m_removing = null;
            Tool.RemovalProgress = null;
            return;
        }

        if (m_removing != target)
        {
            m_removing = target;
            Tool.RemovalProgress = 0f;
        }

        // With RemovalDuration 1 at 60 frames per second each frame adds about 0.0167, so progress
        // reaches 1 after about 60 frames; with 0.5 it takes about 30.
        Tool.RemovalProgress += Time.deltaTime / Tool.RemovalDuration;
        if (Tool.RemovalProgress >= 1f)
        {
            // The handler repeats every check on its side; progress is cleared so a further
            // removal starts from zero.
            m_cmdRemove.CallCommand(this, target.GetComponent<NetworkIdentity>());
            m_removing = null;
            Tool.RemovalProgress = null;
        }
    }

    /// <summary>Asks the server to build the module from the placement item at the placement in the parent grid.</summary>
    public virtual void BuildModule(GridModule prefab, GridModule moduleToReplace, GridPlacement placement, Transform parent)
    {
        // Nothing is sent when the parent has no GridContainer.
        if (parent.TryGetComponent(out GridContainer container))
            m_cmdBuild.CallCommand(this, PlacementItem, container, placement);
    }

    protected virtual void OnPreviewItemChanging(ItemVariant newPreviewItem)
    {
        // The old preview is destroyed before the new one is made, so at most one preview exists
        // per subtool.
        if (m_preview != null)
            Destroy(m_preview);

        m_previewItem = newPreviewItem;
        var prefab = GetPrefab(newPreviewItem);
        // The preview is created inactive under this subtool; an item without a prefab leaves no
        // preview.
        m_preview = prefab != null ? CreatePreview(prefab, transform) : null;
    }

    internal void ClearPreview()
    {
        m_removalTarget = null;
        // The rebuild runs only when a preview item or object remains, so the per-frame calls from
        // an inactive tool do no work once cleared.
        if (m_previewItem.Item != null || m_preview != null)
            OnPreviewItemChanging(default);
    }

    private void OnDisable()
    {
        ClearPreview();
    }

    protected static void SetPreviewColor(GameObject preview, Color color)
    {
        foreach (var renderer in preview.GetComponentsInChildren<Renderer>(true))
        {
            // Reading renderer.materials gives the preview's renderers their own material
            // instances, so the tint leaves the prefab's shared materials unchanged.
            foreach (var material in renderer.materials)
                material.color = color;
        }
    }

    /// <summary>A module may be built by the user when its grid is active and the user is in the drillship's crew.</summary>
    protected static bool CanBuildInside(GridContainer container, GameObject user)
    {
        if (container == null || !container.isActiveAndEnabled)
            return false;

        // A grid with no TrainCrew above it can be built in by any user.
        var crew = container.GetComponentInParent<TrainCrew>();
        return crew == null || crew.CanUse(user);
    }

    protected bool CanBuildInside(GridContainer container) => CanBuildInside(container, Tool.User.gameObject);

    protected static bool IsDamaged(GridModule module) => module.TryGetComponentSafe(out Health health) && health.IsDamaged;

    protected static bool IsDestroyed(GridModule module) => module.TryGetComponentSafe<DestroyedModule>() != null;

    /// <summary>True when no module stands in the bounds but destroyed ones (replaced by building there) and no obstacle.</summary>
    protected static bool IsAreaEmpty(GridContainer container, BoundsI bounds) => CanOccupy(container, bounds, false);

    protected bool ValidateDistance(GridModule module) => ValidateDistance(module.WorldCenter, module.Size);

    /// <summary>Returns the items of the subparts mounted in the object to the inventory; false when they do not fit.</summary>
    protected bool RemoveChildSubparts(GameObject obj)
    {
        // Subparts are handled one at a time; when the inventory refuses one, false is returned
        // and slots handled before it stay emptied.
        foreach (var slot in obj.GetComponentsInChildren<SubpartSlot>())
        {
            var subpart = slot.Subpart;
            if (subpart == null)
                continue;

            // A subpart with no item is only taken off its slot.
            if (subpart.Item != null && !Inventory.TryAdd(subpart.Item, PropertySetReader.EmptySet, 1))
                return false;

            slot.SetSubpart(null);
        }
        return true;
    }

    private bool CanRemove(GameObject target)
    {
        // Default modules are never removable; a damaged module can be removed only once
        // destroyed, while an undamaged one can be removed at any time.
        return target != null && target.TryGetComponent(out GridModule module) && !module.IsDefaultModule && (IsDestroyed(module) || !IsDamaged(module));
    }

    private bool ValidateDistance(Vector3 center, Vector3I size)
    {
        // Reach adds half the module's diagonal in world units to the build radius: size (1,1,1)
        // gives about 0.866 cubes more. Squared distances are compared to avoid a square root.
        float reach = Tool.BuildRadius + ((Vector3)size).magnitude * GridModule.CubeSize * 0.5f;
        return (center - Tool.User.AimOrigin.Position).sqrMagnitude <= reach * reach;
    }

    private static bool CanOccupy(GridContainer container, BoundsI bounds, bool replaceDefaultModules)
    {
        using (m_tmpModules.Temporary())
        {
            container.GetModules(bounds.Min, bounds.Size, m_tmpModules);
            foreach (var module in m_tmpModules)
            {
                // A module blocks the area unless it is destroyed, or it is a default module and
                // replaceDefaultModules is set; OnCmdBuild sets this for exterior modules.
                if (!IsDestroyed(module) && !(replaceDefaultModules && module.IsDefaultModule))
                    return false;
            }
        }

        foreach (var obstacle in container.Obstacles)
        {
            // Any obstacle intersecting the bounds blocks the area, even where no module stands.
            if (bounds.Intersects(obstacle.Value))
                return false;
        }
        return true;
    }

    private static bool IsValidPlacement(GridContainer container, GridModule prefab, GridPlacement placement)
    {
        // Exterior modules are checked against the grid's size and their exterior direction;
        // interior ones must lie inside the grid and have floor support.
        if (!prefab.IsInteriorModule)
            return GridModule.IsValidPlacement(container.Size, placement, prefab.Size, prefab.ExteriorDirection);

        var bounds = placement.CalculateBounds(prefab.Size);
        return new BoundsI(Vector3I.Zero, container.Size).Contains(bounds) && container.HasFloorSupport(bounds.Min, bounds.Size);
    }

    private void OnCmdBuild(ItemVariant item, GridContainer container, GridPlacement placement)
    {
        // The handler runs the client's checks again on its own state; the inventory item is taken
        // last, only after every other check has passed.
        var prefab = GetPrefab(item).TryGetComponentSafe<GridModule>();
        if (prefab == null || container == null || !IsPlaceable(item) || !CanBuildInside(container) || !IsValidPlacement(container, prefab, placement))
            return;

        var bounds = placement.CalculateBounds(prefab.Size);
        // Cell bounds become a world point: Min (0,0,0) and Max (2,1,1) give the local point (1,
        // 0.5, 0.5) times CubeSize, which the container transforms into world space.
        var center = container.transform.TransformPoint((Vector3)(bounds.Min + bounds.Max) * (GridModule.CubeSize * 0.5f));
        if (!CanOccupy(container, bounds, !prefab.IsInteriorModule) || !ValidateDistance(center, prefab.Size) || !Inventory.TryRemove(item.Item))
            return;

        using (m_tmpModules.Temporary())
        {
            container.GetModules(bounds.Min, bounds.Size, m_tmpModules);
            foreach (var module in m_tmpModules)
            {
                // Only destroyed modules in the area are removed before the new module spawns.
                if (IsDestroyed(module))
                    Destroy(module.gameObject);
            }
        }

        GridModule.Spawn(prefab, container.transform, placement);
    }

    private void OnCmdRemove(NetworkIdentity identity)
    {
        // Removal repeats the client's checks, and the subparts' items go back to the inventory
        // before the module itself.
        if (identity == null || !identity.TryGetComponent(out GridModule module) || !CanRemove(module.gameObject) ||
            !IsValidTarget(module.gameObject, false) || !ValidateDistance(module) || !RemoveChildSubparts(module.gameObject))
            return;

        // A destroyed module is removed without returning its item; an intact one is removed only
        // when its item fits in the inventory.
        if (IsDestroyed(module) || Inventory.TryAdd(module.Item, PropertySetReader.EmptySet, 1))
            Destroy(module.gameObject);
    }

    // A ghost of the prefab: its meshes only, with none of its behaviours or colliders.
    private static GameObject CreatePreview(GameObject prefab, Transform parent)
    {
        // The root takes the prefab's pose, and each mesh part copies its world pose, so the parts
        // keep the prefab's layout.
        var root = new GameObject(prefab.name + " (Preview)");
        root.transform.SetPositionAndRotation(prefab.transform.position, prefab.transform.rotation);
        foreach (var renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
        {
            // Renderers without a MeshFilter are skipped, as only the mesh and materials are
            // copied.
            if (!renderer.TryGetComponent(out MeshFilter filter))
                continue;

            var part = new GameObject(renderer.name);
            part.transform.SetPositionAndRotation(renderer.transform.position, renderer.transform.rotation);
            // While the part has no parent, localScale is its world scale; SetParent with true
            // then keeps that pose under the root.
            part.transform.localScale = renderer.transform.lossyScale;
            part.transform.SetParent(root.transform, true);
            part.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
            part.AddComponent<MeshRenderer>().sharedMaterials = renderer.sharedMaterials;
        }

        root.SetActive(false);
        // The root is deactivated and keeps its world pose when it moves under the given parent.
        root.transform.SetParent(parent, true);
        return root;
    }
}
