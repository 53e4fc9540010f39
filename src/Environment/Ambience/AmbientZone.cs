using UnityEngine;
using UnityEngine.Audio;


/// <summary>
/// Defines audio zone with particular ambient setting.
/// </summary>
public class AmbientZone : AmbientZoneBase
{
    protected virtual void OnEnable()
    {
        TrackingHandler<AmbientZone>.AddInstance(this);
    }

    protected virtual void OnDisable()
    {
        TrackingHandler<AmbientZone>.RemoveInstance(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, m_radius);
    }

    #region Queries

    public static OrderedHashSet<AmbientZone>.Reader Instances => TrackingHandler<AmbientZone>.Instances;

    /// <returns>Highest-priority ambient zone in specified position that is closest of zones with same priority.</returns>
    public static AmbientZone GetZone(Vector3 position)
    {
        AmbientZone currentZone = null;
        foreach (AmbientZone zone in TrackingHandler<AmbientZone>.Instances)
        {
            GetZone(position, ref currentZone, zone);
        }

        return currentZone;
    }

    #endregion
}
