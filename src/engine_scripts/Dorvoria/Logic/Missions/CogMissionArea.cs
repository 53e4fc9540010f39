/*
 * Groups serialized cog mission locations with a shared events object, handing out a new
 * ArrayReader over the array on each access.
 */
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// One or more cog mission location.
/// </summary>
public class CogMissionArea : MonoBehaviour
{
    /// <summary>
    /// Starts as an empty array rather than null.
    /// </summary>
    [SerializeField, NotNull] private CogMissionLocation[] m_locations = EmptyArray<CogMissionLocation>.Value;
    [SerializeField, NotNull] private GameObjectEvents m_events;

    public GameObjectEvents Events => m_events;
    public ArrayReader<CogMissionLocation> Locations => new ArrayReader<CogMissionLocation>(m_locations);
}
