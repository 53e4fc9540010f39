/*
 * Once the ship's hull health level falls below a threshold, the ship is marked as decaying, and
 * on the server every exterior module's health is lowered to a set level in a single pass. Update
 * checks the state each frame first. While the ship is decaying, it moves a HUD marker to one
 * exterior module that has Health, taken from the first grid that still has hull; otherwise the
 * marker is hidden. The decaying flag is cleared only in OnEnable, so the module damage runs at
 * most once per enable.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DrillshipDecay : MonoBehaviour
{
    [SerializeField, Range(0f, 1f), Tooltip("Hull level from which is decay active")]
    private float m_hullLevel = 0.25f;

    [SerializeField, Range(0f, 1f), Tooltip("When decay activates health of remaining modules is reduced to this level")]
    private float m_moduleDamageLevel = 0.25f;
    [NotNull, SerializeField]
    private Drillship m_drillship;
    [NotNull, SerializeField]
    private TrainRuntime m_runtime;
    [NotNull, SerializeField]
    private GameObject m_hudMarker;

    private bool m_isDecaying;


    private void OnEnable()
    {
        m_isDecaying = false;
    }

    private void Update()
    {
        UpdateDecayState();

        if (m_isDecaying && TryFindModule(out GridModule module))
        {
            m_hudMarker.transform.position = module.WorldCenter;
            m_hudMarker.SetActive(true);
        }
        else
        {
            m_hudMarker.SetActive(false);
        }
    }

    private void UpdateDecayState()
    {
        // The !m_isDecaying guard makes this a one-way transition, so later hull drops never
        // reapply module damage.
        if (!m_isDecaying && m_runtime.HealthLevel < m_hullLevel)
        {
            m_isDecaying = true;

            // Only the server changes health. A damage level of 1 turns the reduction off.
            if (NetworkServer.active && m_moduleDamageLevel < 1f)
            {
                foreach (GridContainer grid in m_drillship.Grids)
                {
                    foreach (GridModule module in grid.Modules)
                    {
                        // Modules are only lowered, never raised. For example, with a level of
                        // 0.25, a module at 0.1 stays at 0.1 and a module at 0.8 drops to 0.25.
                        if (!module.IsInteriorModule && module.TryGetComponentSafe<Health>(out Health health) && health.Level > m_moduleDamageLevel)
                        {
                            health.SetHealthLevel(m_moduleDamageLevel, gameObject, DamageType.Unknown);
                        }
                    }
                }
            }
        }
    }

    private bool TryFindModule(out GridModule result)
    {
        result = null;
        GridContainer grid = GetGrid();
        if (grid != null)
        {
            // The marker goes to the module whose bounds reach the highest z. On a tie the first
            // module enumerated wins, because the comparison is strict.
            int maxZ = int.MinValue;
            foreach(GridModule module in grid.Modules)
            {
                if (!module.IsInteriorModule && module.TryGetComponentSafe<Health>())
                {
                    BoundsI bounds = module.Bounds;
                    if (bounds.Max.z > maxZ)
                    {
                        maxZ = bounds.Max.z;
                        result = module;
                    }
                }
            }
        }
        return result != null;
    }

    private GridContainer GetGrid()
    {
        foreach (GridContainer grid in m_drillship.Grids)
        {
            // Grids are checked in Drillship.Grids order, and the first one with positive hull is
            // used. If no grid has positive hull, no marker is shown.
            if (grid.TryGetComponentSafe(out GridHealth gridHealth) && gridHealth.Hull > 0)
            {
                return grid;
            }
        }
        return null;
    }
}
