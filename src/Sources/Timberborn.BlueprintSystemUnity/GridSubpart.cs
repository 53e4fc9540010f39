/*
 * A Subpart that reserves a box in the nearest parent GridContainer, converting it from local
 * space into 0.5-unit grid cells the same way GridObstacle does. It registers its cells on enable
 * and clears them on disable. It refuses placement into a slot when the base checks fail or when
 * the cells it would cover at that slot are not all free.
 */
using UnityEngine;

public class GridSubpart : Subpart
{
    [SerializeField]
    private Vector3 m_min;

    [SerializeField]
    private Vector3 m_max;

    private GridContainer m_container;

    public Vector3 Min => m_min;

    public Vector3 Max => m_max;

    public Bounds Bounds => new Bounds((m_min + m_max) * 0.5f, (m_max - m_min).Abs());

    private void OnEnable()
    {
        m_container = GetComponentInParent<GridContainer>();
        if (m_container != null)
        {
            m_container.SetObstacle(this, CalculateGridBounds(m_container, base.transform));
        }
    }

    private void OnDisable()
    {
        if (m_container != null)
        {
            m_container.ClearObstacle(this);
        }
        m_container = null;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.matrix = base.transform.localToWorldMatrix;
        Gizmos.DrawWireCube((m_min + m_max) * 0.5f, (m_max - m_min).Abs());
        // Only the container found in OnEnable is used here, so the cell range is drawn only for
        // an enabled instance under a container.
        if (m_container != null)
        {
            Gizmos.color = Color.yellow;
            Gizmos.matrix = m_container.transform.localToWorldMatrix;
            BoundsI boundsI = CalculateGridBounds(m_container, base.transform);
            Gizmos.DrawWireCube((boundsI.Min + boundsI.Max) * 0.5f * 0.5f, boundsI.Size * 0.5f);
        }
    }

    /// <summary>
    /// The cells are computed at the slot's transform, where the subpart would be placed; without a
    /// parent container, only the base check applies.
    /// </summary>
    public override bool CanInstantiateInto(SubpartSlot slot, out string notificationId)
    {
        if (!base.CanInstantiateInto(slot, out notificationId))
        {
            return false;
        }
        GridContainer container = slot.GetComponentInParent<GridContainer>();
        if (container != null)
        {
            BoundsI bounds = CalculateGridBounds(container, slot.transform);
            return container.IsAreaEmpty(bounds.Min, bounds.Size, false, false);
        }
        return true;
    }

    private BoundsI CalculateGridBounds(GridContainer container, Transform subpartTransform)
    {
        Bounds bounds = Bounds;
        Bounds bounds2 = bounds.Transform(container.transform.worldToLocalMatrix * subpartTransform.localToWorldMatrix);
        BoundsI result;
        // Min is floored and max is ceiled in half-unit cells, so a box touching part of a cell
        // claims it; for example, 0.3 to 1.1 becomes cells 0 to 3.
        result.Min = (Vector3I)(bounds2.min / 0.5f).Floor();
        result.Max = (Vector3I)(bounds2.max / 0.5f).Ceil();
        return result;
    }
}
