/*
 * Extends subpart death handling for a floor. After the base handling, it destroys interior
 * modules in the parent GridContainer that have lost their floor support.
 */
using System.Collections.Generic;
using UnityEngine;

public class FloorDeath : SubpartDeath
{
    /// <summary>
    /// Static scratch list shared by all instances; the Temporary token hands it out for the
    /// duration of the using block.
    /// </summary>
    private static List<GameObject> m_destroyModules = new List<GameObject>(8);

    protected override void OnDeath(DeathEvent obj)
    {
        base.OnDeath(obj);
        GridContainer gridContainer = GetComponentInParent<GridContainer>();
        using (CollectionExtensions.ClearToken<GameObject> item = CollectionExtensions.Temporary(m_destroyModules))
        {
            foreach (GridModule module in gridContainer.Modules)
            {
                // Skips ground-level modules (y of 0) and ghost-layer modules.
                if (module.IsInteriorModule && module.Position.y != 0 && module.gameObject.layer != Layers.Ghost && !gridContainer.HasFloorSupport(module.Position, module.OrientedSize))
                {
                    m_destroyModules.Add(module.gameObject);
                }
            }
            // Collects first, then pops and destroys, draining the shared list.
            while (m_destroyModules.TryPop(out var result))
            {
                Object.Destroy(result);
            }
        }
    }
}
