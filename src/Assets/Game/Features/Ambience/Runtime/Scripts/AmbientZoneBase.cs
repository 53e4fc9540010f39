/*
 * Picks which ambient zone applies at a position and holds the settings each zone exposes: radius,
 * priority and mixer snapshot. Subclasses are compared through the static GetZone helper, which is
 * called once per candidate with the best zone found so far passed by ref. The winner is the
 * covering zone with the highest priority, and the nearest one among zones with equal priority. A
 * radius of zero or less makes a zone cover every position.
 */
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Abstract class that defines a single <see cref="AmbientZone"/> instance.
/// </summary>
public abstract class AmbientZoneBase : MonoBehaviour
{
	//================================================================================
	// Serialized Fields
	//================================================================================

	[SerializeField, Tooltip("Zone radius, use zero for global zone")]
	protected float m_radius = 100.0f;

	/// <summary>
	/// Higher wins outright; distance only matters between zones whose priorities are equal.
	/// </summary>
	[SerializeField, Tooltip("Zone priority, zone with highest priority in range is used")]
	protected int m_priority = 0;

	/// <summary>
	/// Snapshot that AmbientZoneListener transitions the mixer to when this zone becomes the chosen
	/// one.
	/// </summary>
	[NotNull, SerializeField, Tooltip("AudioMixerSnapshot for this zone")]
	protected AudioMixerSnapshot m_snapshot;

	//================================================================================
	// Getters
	//================================================================================

	public float Radius => m_radius;

	public int Priority => m_priority;

	public AudioMixerSnapshot Snapshot => m_snapshot;

	//================================================================================
	// Validators
	//================================================================================

	[HelpBox(35, MessageType = HelpBoxMessageType.Info)]
	string HelpBox => m_radius <= 0.0f ? "Zone is global (radius <= 0)" : null;

	//================================================================================
	// Queries
	//================================================================================

	/// <summary>
	/// Replaces <paramref name="currentZone"/> with <paramref name="otherZone"/> when it covers <paramref name="position"/>
	/// and has higher priority, or has the same priority and is closer.
	/// </summary>
	public static void GetZone<T>(Vector3 position, ref T currentZone, T otherZone) where T : AmbientZoneBase
	{
		// Coverage is strict: with radius 10 and the position exactly 10 away, 100 < 100 is false
		// and the zone is ignored. Radius <= 0 skips the distance test.
		if (otherZone.m_radius <= 0 || ((Vector3)otherZone.transform.position - position).sqrMagnitude < otherZone.m_radius * otherZone.m_radius)
		{
			// A null current zone accepts any covering zone. On equal priority and equal distance
			// the current zone is kept, so the first candidate visited wins exact ties.
			if (currentZone == null || 
                currentZone.m_priority < otherZone.m_priority || 
				(currentZone.m_priority == otherZone.m_priority && 
				((Vector3)otherZone.transform.position - position).sqrMagnitude < (currentZone.transform.position - position).sqrMagnitude))
			{
				currentZone = otherZone;
			}
		}
	}
}
