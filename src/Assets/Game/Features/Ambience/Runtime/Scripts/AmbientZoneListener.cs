/*
 * Each frame, picks the best ambient zone for this object's position and cross-fades the audio
 * mixer to that zone's snapshot when the choice changes. Candidates are all tracked global
 * AmbientZone instances plus the LocalAmbientZone components on zones this object is currently
 * inside. Those local zones are collected from zone enter and leave events. Zone choice reuses
 * AmbientZoneBase.GetZone, so priority and distance rules match the static query.
 */
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

/// <summary>
/// Component that listens to active <see cref="AmbientZone"/> and applies their settings.
/// </summary>
public class AmbientZoneListener : ZoneBehaviour
{
	//================================================================================
	// Serialized Fields
	//================================================================================

	[SerializeField] float m_transitionDuration = 3;

	//================================================================================
	// Private Fields
	//================================================================================

	List<LocalAmbientZone> m_localZones = new List<LocalAmbientZone>(4);

	/// <summary>
	/// Last chosen zone, compared by reference so a transition starts only on a change.
	/// </summary>
	AmbientZoneBase m_current = null;

	//================================================================================
	// Unity Methods
	//================================================================================

	void Update()
	{
		AmbientZoneBase zone = GetZone();
		// When no zone is found, m_current becomes null but no transition is made, so the mixer
		// stays on the previous snapshot.
		if (zone != m_current)
		{
			m_current = zone;

			if (m_current != null)
			{
				m_current.Snapshot.TransitionTo(m_transitionDuration);
				if (DevSettings.Instance.DebugAudio) Debug.Log($"{nameof(AmbientZoneListener)} '{name}' snapshot transition to: {m_current.Snapshot.name}, {m_transitionDuration}s");
			}
		}
	}

	AmbientZoneBase GetZone()
	{
		AmbientZoneBase currentZone = null;

		// Global zones are visited before local ones, and GetZone keeps the earlier zone on an
		// exact tie, so a global zone beats a local zone with equal priority and distance.
		foreach (var zone in AmbientZone.Instances)
		{
			AmbientZoneBase.GetZone(transform.position, ref currentZone, zone);
		}

		foreach (var zone in m_localZones)
		{
			AmbientZoneBase.GetZone(transform.position, ref currentZone, zone);
		}

		return currentZone;
	}

	//================================================================================
	// IZoneEventListener Implementation
	//================================================================================

	public override void OnActiveZonesChanged(ListReader<Zone> activeZones)
	{
	}

	public override void OnPrimaryZoneChanged(Zone oldZone, Zone newZone)
	{
	}

	public override void OnZoneEnter(Zone zone)
	{
		// The Contains check keeps a zone that is entered twice from being listed twice.
		if (zone.TryGetComponent(out LocalAmbientZone ambientZone) && m_localZones.Contains(ambientZone) == false)
		{
			m_localZones.Add(ambientZone);
		}
	}

	public override void OnZoneLeave(Zone zone)
	{
		// Iterating in reverse so that we can use RemoveAt in iterator.
		for (int i = m_localZones.Count - 1; i >= 0; i--)
		{
			var ambientZone = m_localZones[i];

			// Removes every entry on the left zone's GameObject and also drops destroyed entries,
			// which compare equal to null.
			if (ambientZone == null || ambientZone.gameObject == zone.gameObject)
			{
				m_localZones.RemoveAt(i);
			}
		}
	}
}
