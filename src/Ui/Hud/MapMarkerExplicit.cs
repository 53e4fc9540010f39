/*
 * Map marker whose position is set from code, starting at its transform position in Awake, with
 * the island level looked up from the current island and cached.
 */
using UnityEngine;

public class MapMarkerExplicit : MapMarkerBase
{
    /// <summary>
    /// Starting at float.MaxValue makes the first GetPlacement look up the level, because any real
    /// position is far more than 5 units away.
    /// </summary>
    private Vector3 m_lastPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
    private Vector3 m_position;
    private int m_islandLevel;

    public Vector3 Position
    {
        get => m_position;
        set => m_position = value;
    }

    protected override void Awake()
    {
        m_position = transform.position;
        base.Awake();
    }

    protected override void GetPlacement(out Vector3 position, out int islandLevel)
    {
        // The level is recomputed only after the position has moved more than 5 units from the
        // last lookup; smaller moves keep the old level.
        if (Vector3.SqrMagnitude(m_position - m_lastPosition) > 5f * 5f)
        {
            m_lastPosition = m_position;
            m_islandLevel = Island.Current.Levels.GetIslandLevel(m_position);
        }
        position = m_position;
        islandLevel = m_islandLevel;
    }
}
