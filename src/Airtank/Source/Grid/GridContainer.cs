/*
 * Tracks the modules registered in a box-shaped grid of cells, plus obstacle boxes keyed by owner
 * and floor slots with holes, and answers placement questions from them. Modules enter and leave
 * through AddModule and RemoveModule. These raise ModuleChanged and, when the network parent is
 * the server, spawn or unspawn the module's network identity. IsAreaEmpty, GetModules and
 * HasFloorSupport test integer boxes, built from a position plus a size, against those modules,
 * obstacles and floor holes. Load first clears non-default modules. It then writes saved data onto
 * default modules found by placement and spawns the other modules from prefabs that fit their
 * saved placement.
 */
using System.Collections.Generic;
using UnityEngine;
using Rock;
using UnityEngine.Networking;
using System;
using System.Linq;

public class GridContainer : NetworkChild
{
    /// <summary>
    /// World size of one cell; Size times this gives local units, so 12 cells span 6 units.
    /// </summary>
    public const float CubeSize = 0.5f;
    /// <summary>
    /// The only raised floor height: GetFloorLevel maps any y of 6 or more to 6, and
    /// HasFloorSupport accepts only bottoms at y 0 or 6.
    /// </summary>
    public const int FixedFloorLevel = 6;

    [Range(1, 128)]
    public int SizeX = 12;
    [Range(1, 128)]
    public int SizeY = 12;
    [Range(1, 128)]
    public int SizeZ = 12;

    [NotNull, SerializeField]
    private FloorSubpartSlot[] m_floors = EmptyArray<FloorSubpartSlot>.Value;
    /// <summary>
    /// A set, so adding a module twice stores it once, though AddModule still raises ModuleChanged
    /// each time.
    /// </summary>
    private HashSet<GridModule> m_modules = new HashSet<GridModule>();
    /// <summary>
    /// Keyed by owner, so each owner has at most one box; IsAreaEmpty treats every box as occupied
    /// whatever its flags say.
    /// </summary>
    private Dictionary<MonoBehaviour, BoundsI> m_obstacles = new Dictionary<MonoBehaviour, BoundsI>();

    public Vector3I Size { get { return new Vector3I(SizeX, SizeY, SizeZ); } }
    /// <summary>
    /// The local center is half of Size times CubeSize; for 12 cells on every axis that is (3,3,3)
    /// before transforming.
    /// </summary>
    public Vector3 WorldCenter { get { return transform.TransformPoint(Size * CubeSize * 0.5f); } }
    /// <summary>
    /// Centered at half the size, so the box runs from the local origin to Size times CubeSize and
    /// cell (0,0,0) starts at the container origin.
    /// </summary>
    public Bounds LocalBounds { get { Vector3 size = Size * CubeSize; return new Bounds(size / 2, size); } }
    public HashSetReader<GridModule> Modules { get { return m_modules; } }
    public ArrayReader<FloorSubpartSlot> Floors { get { return m_floors; } }
    public DictionaryReader<MonoBehaviour, BoundsI> Obstacles { get { return m_obstacles; } }

    public event Action<GridModule, ModuleChangeKind> ModuleChanged;

    /// <summary>
    /// On clients this leaves only default modules, with Rebuild deciding which of them are active.
    /// </summary>
    public override void OnClientClear()
    {
        ClearModules();
    }

    public override void OnServerSpawn()
    {
        // Modules are spawned together with the container, so clients receive every module
        // registered before the container spawned.
        foreach (GridModule module in m_modules)
            NetworkServer.Spawn(module.netIdentity);
    }

    public override void OnObserverChanged(NetworkConnection clientConnection)
    {
        // Each module's observers are rebuilt for the same connection, so module visibility
        // follows the container's.
        foreach (GridModule module in m_modules)
            module.netIdentity.RebuildObserver(clientConnection);
    }

    public void SpawnModules()
    {
        // Spawning needs a network parent; with none, nothing is spawned.
        if (NetworkParent != null)
        {
            foreach (GridModule module in m_modules)
                NetworkServer.Spawn(module.netIdentity);
        }
    }

    public void AddModule(GridModule module)
    {
        m_modules.Add(module);
        // The event fires before spawning, so handlers see the module registered before clients
        // receive it.
        ModuleChanged?.Invoke(module, ModuleChangeKind.Added);

        if (NetworkParent != null && NetworkParent.isServer)
            NetworkServer.Spawn(module.netIdentity);
    }

    public void RemoveModule(GridModule module)
    {
        // Unspawning happens while the module is still in the set, before handlers hear of the
        // removal.
        if (NetworkParent != null && NetworkParent.isServer)
            NetworkServer.UnSpawn(module.gameObject);

        m_modules.Remove(module);
        ModuleChanged?.Invoke(module, ModuleChangeKind.Removed);
    }

    public void ClearModules()
    {
        // The list is copied first because SetActive(false) runs GridModule.OnDisable, which calls
        // RemoveModule and changes the module set in the middle of the loop.
        foreach (var item in new GridModuleIterator(this).ToArray())
        {
            if (!item.IsDefaultModule)
            {
                // Deactivating first takes the module out of the container at once through its
                // OnDisable.
                item.gameObject.SetActive(false);
                item.gameObject.DestroyAuto();
            }
        }

        GridDefaultModules defaultModules;
        // With the non-default modules gone, Rebuild re-activates every default module whose area
        // is now free.
        if (TryGetComponent(out defaultModules))
            defaultModules.Rebuild();
    }

    /// <summary>
    /// Sets an obstacle in the container. Modules can still be attached to the top of the obstacle but not inside it.
    /// </summary>
    /// <param name="owner">Not null, new obstacle replaces the previous one if found</param>
    public void SetObstacle(MonoBehaviour owner, BoundsI obstacle)
    {
        // The indexer overwrites any earlier box for the same owner.
        m_obstacles[owner] = obstacle;
    }

    public void ClearObstacle(MonoBehaviour owner)
    {
        m_obstacles.Remove(owner);
    }

    /// <summary>
    /// Get all modules intersecting with the bounds. Doesn't care if modules have different exterior.
    /// </summary>
    public void GetModules(Vector3I pos, Vector3I size, List<GridModule> resultList)
    {
        // The query box runs from pos to pos + size; for example, pos (0,0,0) with size (4,2,4)
        // spans the corners (0,0,0) and (4,2,4).
        BoundsI bounds = BoundsI.FromPoints(pos, pos + size);
        foreach (var item in Modules)
        {
            // Container != null also skips a module that is leaving, since RemoveFromContainer
            // clears it before calling RemoveModule.
            if (item.gameObject.layer != Layers.Ghost && item.gameObject.activeInHierarchy && item.Container!= null ) // Ghost and inactive items are excluded
            {
                // Each module's box comes from its snapped Position and OrientedSize, not from its
                // transform.
                BoundsI itemBounds = BoundsI.FromPoints(item.Position, item.Position + item.OrientedSize);
                if (bounds.Intersects(itemBounds))
                    resultList.Add(item);
            }
        }
    }

    /// <summary>
    /// A linear scan that rebuilds a placement from each module's transform and returns the first
    /// match, or null.
    /// </summary>
    public GridModule GetModule(GridPlacement placement)
    {
        foreach (var item in Modules)
        {
            if (new GridPlacement(item.transform) == placement)
                return item;
        }
        return null;
    }

    /// <summary>
    /// Find module by placement
    /// </summary>
    private GridModule FindModule(GridPlacement placement)
    {
        // Same match as GetModule, but it walks GridModuleIterator instead of the registered set.
        foreach (var module in new GridModuleIterator(this))
        {
            if (new GridPlacement(module.transform) == placement)
                return module;
        }
        return null;
    }

    /// <summary>
    /// The flags let default modules test their own area without being blocked by other default or
    /// interior modules.
    /// </summary>
    public bool IsAreaEmpty(Vector3I pos, Vector3I size, bool ignoreDefaultModules = false, bool ignoreInteriorModules = false)
    {
        BoundsI bounds = BoundsI.FromPoints(pos, pos + size);
        foreach (var item in Modules)
        {
            if (ignoreDefaultModules && item.IsDefaultModule)
                continue;

            if (ignoreInteriorModules && item.IsInteriorModule)
                continue;

            if (item.gameObject.layer != Layers.Ghost && item.gameObject.activeInHierarchy && item.Container != null) // Ghost and inactive items are excluded
            {
                BoundsI itemBounds = BoundsI.FromPoints(item.Position, item.Position + item.OrientedSize);
                if (bounds.Intersects(itemBounds))
                    return false;
            }
        }
        // Obstacles block the area even when both ignore flags are set.
        foreach (var item in m_obstacles)
        {
            if (bounds.Intersects(item.Value))
                return false;
        }
        return true;
    }

    public int GetFloorLevel(Vector3I cubePosition)
    {
        // For example, y 8 gives 6 and y 5 gives 0.
        if (cubePosition.y >= FixedFloorLevel)
            return FixedFloorLevel;
        else
            return 0;
    }

    public bool HasFloorSupport(Vector3I position, Vector3I localSize)
    {
        BoundsI bounds = BoundsI.FromPoints(position, position + localSize);
        // A bottom at y 0 always has support; any bottom other than 0 or 6, such as 3, never does.
        if (bounds.Min.y == 0)
            return true;
        else if (bounds.Min.y != FixedFloorLevel)
            return false;

        // At the raised level, the box is projected onto x/z and rejected if it overlaps any floor
        // hole.
        Vector2I min = new Vector2I(bounds.Min.x, bounds.Min.z);
        Vector2I max = new Vector2I(bounds.Max.x, bounds.Max.z);
        foreach (var item in m_floors)
        {
            if (Vector2I.Intersects(min, max, item.HoleMin, item.HoleMax))
                return false;
        }
        return true;
    }

    public void Save(List<DataModuleGameObject> modules)
    {
        foreach (var module in new GridModuleIterator(this))
        {
            // A non-default module with no item is still saved after the warning.
            if (!module.IsDefaultModule && module.Item == null)
                Debug.LogWarningFormat(module.gameObject, "Saving module with null item {0}", module.gameObject);
            DataModuleGameObject instance = null;
            module.gameObject.Save(ref instance);
            // A null Module marks a default module; Load uses this to reuse the existing instance
            // instead of spawning a prefab.
            instance.Module = module.IsDefaultModule ? null : module.Item;
            // An empty variant key is stored as null.
            instance.ModuleVariant = string.IsNullOrEmpty(module.VariantKey) ? null : module.VariantKey;
            instance.Placement = new GridPlacement(module.transform);
            modules.Add(instance);
        }
    }

    public void Load(List<DataModuleGameObject> modules)
    {
        // After clearing, only default modules remain, so default-module data can be matched to
        // them by placement.
        ClearModules();

        foreach (var data in modules)
        {
            if (data.Module == null) // Default module
            {
                // Default modules are never spawned here; data with no matching placement is only
                // logged.
                GameObject itemObject = FindModule(data.Placement).GetGameObject();
                if (itemObject != null)
                    itemObject.Load(data);
                else
                    Debug.LogWarningFormat(data.Module, "Obsolete module not loaded at {0}, grid size {1}", data.Placement.ToString(), Size);
            }
            else
            {
                GridModule module;
                // The prefab is the preferred variant if it fits the placement; otherwise it is
                // the first other variant of the item that fits.
                if (GridModule.TryGetPlaceablePrefab(data.Module, data.ModuleVariant, Size, data.Placement, out module))
                {
                    // Exterior modules that do not face Top are forced to Y 0; this happens after
                    // the fit check.
                    if (module.ExteriorDirection != 0 && module.ExteriorDirection != AxisFlags.Top)
                    {
                        data.Placement.Y = 0;
                    }
                    if (module.ExteriorDirection != 0)
                    {
                        // Exterior modules get Z rounded to the nearest multiple of 4, so Z 5
                        // becomes 4 and Z 7 becomes 8.
                        data.Placement.Z = (byte)(Mathf.RoundToInt(data.Placement.Z / 4f) * 4);
                    }
                    // The instance is parented to this container, so once enabled its OnEnable
                    // registers it here.
                    GameObject moduleObject = GridModule.Spawn(module, transform, data.Placement).gameObject;
                    moduleObject.Load(data);
                }
                else
                {
                    Debug.LogErrorFormat(data.Module, "Cannot load module {0}, module cannot be placed at {1}, grid size {2}", data.Module.Name, data.Placement.ToString(), Size);
                }
            }
        }
    }

    [Button]
    private void Editor_RemoveAllModules()
    {
        foreach (var item in new GridModuleIterator(this).ToArray())
        {
            if (!item.IsDefaultModule)
                DestroyImmediate(item.gameObject);
        }
    }
}
