/*
 * A block of SizeX by SizeY by SizeZ cells that registers with a GridContainer on its parent
 * transform and snaps a grid position and rotated size when it registers. Static helpers push
 * exterior modules against the container side their exterior faces and check whether a placement
 * is valid for a size and direction. They also pick a prefab variant of an item that fits a
 * placement; GridContainer.Load uses them to respawn saved modules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Module is added to grid in OnEnable, removed OnDisable.
/// </summary>
[SelectionBase, ExecuteAlways]
public class GridModule : ItemObject, IMarkerLocation, IStatsProvider
{
    public const float CubeSize = 0.5f;

    [Range(1, 128), Space]
    public int SizeX = 12;
    [Range(1, 128)]
    public int SizeY = 12;
    [Range(1, 128)]
    public int SizeZ = 12;
    [Tooltip("True when module is default module")]
    public bool IsDefaultModule;
    [Tooltip("The direction in which has the module it's exterior parts")]
    public AxisFlags ExteriorDirection;

    /// <summary>
    /// Null while unregistered; Position and OrientedSize are then zero.
    /// </summary>
    private GridContainer m_container;
    private Vector3I m_position;      // in grid position, no side effects
    private Vector3I m_orientedSize;  // Size oriented in grid/module space

    [Display(45)]
    public int ModuleCount { get { return Math.Max(SizeZ / 4, 1); } }

    public Vector3I Size { get { return new Vector3I(SizeX, SizeY, SizeZ); } }
    public Vector3I Position { get { return m_position; } }
    public Vector3I OrientedSize { get { return m_orientedSize; } }
    public BoundsI Bounds { get { return BoundsI.FromPoints(m_position, m_position + m_orientedSize); } }
    public GridContainer Container { get { return m_container; } }
    public bool IsInteriorModule { get { return ExteriorDirection == AxisFlags.Undefined; } }
    /// <summary>
    /// TransformVector applies rotation and scale to the half size before adding it to the pivot.
    /// </summary>
    public Vector3 WorldCenter { get { return transform.position + transform.TransformVector(Size * 0.5f * CubeSize); } }
    public AxisFlags OrientedExteriorDirection { get { return GridPlacement.GetOrientedExteriorDirection(ExteriorDirection, transform.localRotation); } }
    Vector3 IMarkerLocation.Location { get { return WorldCenter; } }

    [Validate("Default module must have empty VariantKey")]
    protected bool ValidateDefaultModule { get { return !IsDefaultModule || VariantKey == string.Empty; } }

    public bool CanUpgrade(GridModule upgradeTo)
    {
        // Upgrading is allowed only while a DestroyedModule component is on this object.
        return gameObject.TryGetComponentSafe<DestroyedModule>() != null;
    }

    private void OnEnable()
    {
        AddToContainer();
    }

    private void OnDisable()
    {
        RemoveFromContainer();
    }


    private void OnTransformParentChanged()
    {
        // Moving to a different parent re-registers the module; AddToContainer removes it from the
        // old container first.
        if (transform.parent.GetGameObject() != m_container.GetGameObject())
            AddToContainer();
    }

    private void AddToContainer()
    {
        // Removing first keeps the module in at most one container and zeroes its snapped values.
        RemoveFromContainer();
        // Only the direct parent is searched, so a module nested deeper is never registered.
        m_container = transform.parent.TryGetComponentSafe<GridContainer>();
        if (m_container != null)
        {
            // Position and size are snapped before AddModule, so ModuleChanged handlers read the
            // final Bounds.
            Snap(this, transform, out m_position, out m_orientedSize);
            m_container.AddModule(this);
        }
    }

    private void RemoveFromContainer()
    {
        if (m_container != null)
        {
            var container = m_container;
            // The field is cleared before RemoveModule, so code run by its event sees Container as
            // null and skips this module in area queries.
            m_container = null;
            container.RemoveModule(this);
            m_position = new Vector3I();
            m_orientedSize = new Vector3I();
        }
    }

    void IStatsProvider.GetStats(PropertySet result)
    {
        if (!IsInteriorModule) // Do not count interior modules
        {
            // Interior modules are left out of the stats.
            result.Set(RuntimeAssetCache<DynamicStats>.Instance.ModuleSize, ModuleCount);
        }
    }

    public void Editor_AutoAlign()
    {
        if (m_container != null)
        {
            Vector3 localPos = transform.localPosition;
            // The same rules Load applies to saved placements: non-Top exterior modules go to y 0,
            // and every exterior module snaps z to 4-cell steps.
            if (ExteriorDirection != 0 && ExteriorDirection != AxisFlags.Top)
            {
                localPos.y = 0;
            }
            if (ExteriorDirection != 0)
            {
                // 4 cells are 2 units, so z 2.9 gives 2.9 / 0.5 / 4 = 1.45, which rounds to 1 and
                // then becomes 2.0.
                localPos.z = Mathf.Round(localPos.z / CubeSize / 4) * CubeSize * 4;
            }
            // The exterior direction is turned into container space before the module is pushed to
            // that side.
            AlignExteriorModule(ref localPos, m_orientedSize, m_container.Size, ExteriorDirection.Rotate(transform.rotation * Quaternion.Inverse(m_container.transform.rotation)));
            transform.localPosition = localPos;
            
            // Reenable the module, so it is safe when the module component values have changed
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
                gameObject.SetActive(true);
            }
        }
    }

    private IEnumerable<string> ValidateInteriorRendererLayer()
    {
        if (IsInteriorModule)
        {
            foreach (var item in GetComponentsInChildren<MeshRenderer>().Where(s => s.gameObject.layer != Layers.IgnoreExteriorLights))
            {
                yield return "Interior module child MeshRenderer does not have IgnoreExteriorLights layer: " + item.transform.GetPath();
            }
        }
    }

    /// <summary>
    /// Snaps the module to nearest position. Only call this when editing module value, otherwise it will produce side effects.
    /// </summary>
    /// <returns>True, when module has changed position or size</returns>
    public static bool Snap(GridModule module, Transform moduleTransform, out Vector3I position, out Vector3I orientedSize)
    {
        // The old values are read first because, when AddToContainer calls this, the out arguments
        // are these same fields.
        Vector3I oldPosition = module.m_position;
        Vector3I oldSize = module.m_orientedSize;
        GridPlacement.Snap(moduleTransform, module.Size, out position, out orientedSize);
        return oldPosition != position || oldSize != orientedSize;
    }

    public static GridModule Spawn(GridModule prefab, Transform containerTransform, GridPlacement placement)
    {
        Vector3 position = containerTransform.TransformPoint(placement.LocalPosition);
        // The placement's local position and rotation are turned into world values through the
        // container transform.
        Quaternion rotation = containerTransform.rotation * placement.LocalRotation;
        return EditorUtils.Instantiate<GridModule>(prefab, position, rotation, containerTransform);
    }

    /// <summary>
    /// Aligns the module inside the container and pushes it to the side of its exterior direction.
    /// </summary>
    /// <param name="localPos">In, out local position of the module in the container</param>
    /// <param name="orientedSize">Oriented size of the module</param>
    /// <param name="containerSize">Size of the container</param>
    /// <param name="orientedExteriorDir">Exterior direction of the module</param>
    public static bool AlignExteriorModule(ref Vector3 localPos, Vector3I orientedSize, Vector3I containerSize, AxisFlags orientedExteriorDir)
    {
        // The limits are in local units (0.5 per cell). A negative oriented axis raises min, so
        // its cells stay inside the container.
        var min = 0.5f * Vector3.Max(Vector3.zero, (Vector3)(-orientedSize));
        // For a 12-cell axis, size 4 gives min 0 and max 4; size -4 gives min 2 and max 6.
        var max = 0.5f * Vector3.Min((Vector3)containerSize, (Vector3)(containerSize - orientedSize));

        localPos = Vector3.Max(localPos, min);
        localPos = Vector3.Min(localPos, max);
        // After clamping, the position moves to max on the positive exterior axes and then to min
        // on the negative ones.
        localPos = localPos.Lerp(max, orientedExteriorDir.GetPositive());
        localPos = localPos.Lerp(min, orientedExteriorDir.GetNegative());

        // The result is true when applying the positive push again would not change the final
        // position.
        return localPos == localPos.Lerp(max, orientedExteriorDir.GetPositive());
    }

    public static bool IsValidPlacement(Vector3I containerSize, GridPlacement placement, Vector3I moduleSize, AxisFlags exteriorDir)
    {
        // The size and exterior direction are rotated by the placement before alignment.
        placement.CalculateOrientedSize(ref moduleSize, ref exteriorDir);
        Vector3 localAlign = placement.LocalPosition;
        // The placement is valid only if alignment moves it by less than 0.005 units, the square
        // root of 0.000025.
        return AlignExteriorModule(ref localAlign, moduleSize, containerSize, exteriorDir) && (localAlign - placement.LocalPosition).sqrMagnitude < 0.000025f;
    }

    public static bool TryGetPlaceablePrefab(ItemDefinition item, string preferredVariant, Vector3I containerSize, GridPlacement placement, out GridModule prefab)
    {
        // Try to load prefab from preferred variant
        if (item.TryGetPrefab(preferredVariant, out prefab) && IsValidPlacement(containerSize, placement, prefab.Size, prefab.ExteriorDirection))
            return true;

        // Load any module if we didn't found correct module variant
        foreach (var module in item.GetModules())
        {
            // The prefab already tried as the preferred variant is skipped.
            if (module != prefab && IsValidPlacement(containerSize, placement, module.Size, module.ExteriorDirection))
            {
                prefab = module;
                return true;
            }
        }
        return false;
    }
}
