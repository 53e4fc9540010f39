/*
 * A subpart slot that reserves a block of grid cells in its parent GridContainer while a subpart
 * is placed. Switching to a non-null subpart is allowed only if the base slot allows it and that
 * area is empty. Setting a subpart marks the area as an obstacle owned by this slot, and clearing
 * it releases the area.
 */
using UnityEngine;

public class WallSubpartSlot : SubpartSlot
{
    [SerializeField, NotNull] private GridContainer m_container;
    [SerializeField] private BoundsI m_obstacle;

    private void Reset()
    {
        m_container = GetComponentInParent<GridContainer>();
    }

    private void OnDrawGizmosSelected()
    {
        if (m_container != null)
        {
            // Grid bounds are scaled by 0.5 into the container's local units, then drawn in the
            // container's space.
            Vector3 min = m_obstacle.Min * 0.5f;
            Vector3 max = m_obstacle.Max * 0.5f;

            Gizmos.color = Color.magenta;
            Gizmos.matrix = m_container.transform.localToWorldMatrix;
            Gizmos.DrawWireCube((min + max) * 0.5f, (max - min).Abs());
        }
    }

    public override bool CanSwitchSubpart(Subpart subpart, out string notificationId)
    {
        return base.CanSwitchSubpart(subpart, out notificationId) && (subpart == null || m_container.IsAreaEmpty(m_obstacle.Min, m_obstacle.Size, false, false));
    }

    public override Subpart SetSubpart(Subpart prefab)
    {
        Subpart result = base.SetSubpart(prefab);

        if (result != null)
        {
            m_container.SetObstacle(this, m_obstacle);

            return result;
        }

        m_container.ClearObstacle(this);
        return result;
    }
}
