/*
 * Counts the container's hull and maximum hull lazily. Any ModuleChanged event or re-enable marks
 * the totals dirty, and the next read of Hull or MaxHull recounts them.
 */
using UnityEngine;
using Rock;
using System;

public class GridHealth : MonoBehaviour
{
    [NotNull, SerializeField] private GridContainer m_container;

    /// <summary>
    /// Created once in Awake, so the same delegate is removed in OnDisable.
    /// </summary>
    private Action<GridModule, ModuleChangeKind> m_handler;
    private int m_hull;
    private int m_maxHull;
    private bool m_dirty = true;

    [DisplayPlay(22)]
    public int Hull
    {
        get
        {
            UpdateHealth();
            return m_hull;
        }
    }
    [DisplayPlay(32)]
    public int MaxHull
    {
        get
        {
            UpdateHealth();
            return m_maxHull;
        }
    }

    private void Awake()
    {
        m_handler = OnModulesChanged;
    }

    private void OnEnable()
    {
        // Changes made while disabled were not heard, so the totals are recounted.
        m_dirty = true;
        m_container.ModuleChanged += m_handler;
    }


    private void OnDisable()
    {
        m_container.ModuleChanged -= m_handler;
    }


    private void OnModulesChanged(GridModule arg1, ModuleChangeKind arg2)
    {
        m_dirty = true;
    }

    private void UpdateHealth()
    {
        if (m_dirty)
        {
            m_hull = 0;
            m_maxHull = 0;

            foreach (var item in m_container.Modules)
            {
                if (!item.IsInteriorModule)
                {
                    // Only exterior modules count; a module with SizeZ 12 adds 3, and it adds to
                    // Hull only while it has no DestroyedModule component.
                    m_maxHull += item.ModuleCount;
                    if (item.TryGetComponentSafe<DestroyedModule>() == null)
                        m_hull += item.ModuleCount;
                }
            }

            m_dirty = false;
        }
    }
}
