/*
 * Turns a fixed set of pre-placed default modules on and off so they appear only where no other
 * exterior module takes their space. Start runs Rebuild, which activates each default module whose
 * area is free, and then subscribes to the container's ModuleChanged. During play, an added module
 * turns off the defaults it overlaps. A removed module turns back on the overlapped defaults whose
 * area is now free. In the editor, OnValidate schedules a delayed Rebuild for scene instances.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

[ExecuteInEditMode]
public class GridDefaultModules : MonoBehaviour
{
    [NotNull, SerializeField, Tooltip("Grid container")]
    private GridContainer m_container;
    [NotNull, SerializeField, Tooltip("Instances of all default modules")]
    private GridModule[] m_defaultModules = EmptyArray<GridModule>.Value;

    /// <summary>
    /// Subscription waits until Start, so the first OnEnable does not subscribe before the initial
    /// Rebuild; later enables subscribe again.
    /// </summary>
    private bool m_hasStarted;

    public ArrayReader<GridModule> DefaultModules { get { return m_defaultModules; } }

    private void OnEnable()
    {
        if (m_hasStarted)
        {
            // Removing before adding keeps the handler from being subscribed twice.
            m_container.ModuleChanged -= OnModuleChanged;
            m_container.ModuleChanged += OnModuleChanged;
        }
    }

    private void OnDisable()
    {
        m_container.ModuleChanged -= OnModuleChanged;
    }

    private void OnValidate()
    {
        Editor_RebuildNextFrame();
    }

    private void Start()
    {
        Rebuild();

        m_hasStarted = true;
        m_container.ModuleChanged -= OnModuleChanged;
        m_container.ModuleChanged += OnModuleChanged;
    }

    [Conditional("UNITY_EDITOR")]
    private void Editor_RebuildNextFrame()
    {
        // We are in edit mode and the object is in the scene
        if (!Application.isPlaying && !gameObject.IsPersistent())
        {
            EditorUtils.Delayed -= Editor_Rebuilt;
            // Remove-then-add collapses several OnValidate calls into one pending rebuild.
            EditorUtils.Delayed += Editor_Rebuilt;
        }
    }

    private void OnModuleChanged(GridModule module, ModuleChangeKind reason)
    {
        if (!gameObject.activeInHierarchy)
            return; // Events will trigger rebuild when activated

        // SetActive on a default module runs its OnEnable or OnDisable, which raises ModuleChanged
        // again; skipping default modules stops that loop.
        if (module.IsInteriorModule || module.IsDefaultModule || module.gameObject.layer == Layers.Ghost)
            return;

        // In edit mode only Rebuild changes which defaults are active.
        if (Application.isPlaying)
        {
            switch (reason)
            {
                case ModuleChangeKind.Added:
                    DisableDefaultModules(module.Bounds);
                    break;
                case ModuleChangeKind.Removed:
                    EnableDefaultModules(module.Bounds);
                    break;
            }
        }
    }

    private void Editor_Rebuilt()
    {
        // The delayed callback can run after the component is destroyed, which Unity's null
        // comparison detects.
        if (this != null)
            Rebuild();
    }

    public void Rebuild()
    {
        foreach (var module in m_defaultModules)
        {
            GridPlacement placement = new GridPlacement(module.transform);
            // Rotating the size can give negative axes; for example, (2,2,4) turned 90 degrees
            // about y becomes (4,2,-2), and rounding removes float error.
            Vector3I worldSize = Vector3I.Round(placement.LocalRotation * module.Size);
            bool active = m_container.IsAreaEmpty(placement.GridPosition, worldSize, true, true);
            module.gameObject.SetActive(active);
        }
    }

    private void EnableDefaultModules(BoundsI bounds)
    {
        foreach (var module in m_defaultModules)
        {
            if (!module.gameObject.activeSelf)
            {
                GridPlacement placement = new GridPlacement(module.transform);
                Vector3I worldSize = Vector3I.Round(placement.LocalRotation * module.Size);
                BoundsI moduleBounds = BoundsI.FromPoints(placement.GridPosition, placement.GridPosition + worldSize);
                // Inactive modules are not registered, so their Position is zero; this is why the
                // box is rebuilt from the transform instead.
                if (moduleBounds.Intersects(bounds) && m_container.IsAreaEmpty(placement.GridPosition, worldSize, true, true))
                {
                    Health health;
                    if (module.gameObject.TryGetComponentSafe(out health))
                    {
                        // On the server, a health level of 0 is raised to 1 before the module is
                        // shown again.
                        if (NetworkServer.active && health.Level == 0)
                            health.Level = 1;
                        health.enabled = true;
                    }
                    module.gameObject.SetActive(true);
                }
            }
        }
    }

    private void DisableDefaultModules(BoundsI bounds)
    {
        foreach (var module in m_defaultModules)
        {
            if (module.gameObject.activeSelf)
            {
                // Active default modules are registered, so their snapped Position and
                // OrientedSize are valid here.
                BoundsI moduleBounds = BoundsI.FromPoints(module.Position, module.Position + module.OrientedSize);
                if (moduleBounds.Intersects(bounds))
                    module.gameObject.SetActive(false);
            }
        }
    }

}
