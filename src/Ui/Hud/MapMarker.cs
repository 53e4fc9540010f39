/*
 * Map marker placed at its own transform position, with an island level set in the inspector or
 * through IslandLevel instead of computed.
 */
using UnityEngine;

public class MapMarker : MapMarkerBase
{
    [SerializeField] private int m_islandLevel;

    public int IslandLevel
    {
        get => m_islandLevel;
        set => m_islandLevel = value;
    }

    protected override void GetPlacement(out Vector3 position, out int islandLevel)
    {
        position = transform.position;
        islandLevel = m_islandLevel;
    }
}
