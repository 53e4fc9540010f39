/*
 * Spawns ground effects along a drillship's path on the server as the train moves: an exit hole
 * and a repeating row of terrain trails while it surfaces, and an entry hole once it passes the
 * dive point. It listens to the train's position event between enable and disable, and Start must
 * have run before any effect is placed. Each placement first schedules older trail objects near
 * the same spot for destruction, then instantiates the prefab under the location's transform,
 * facing along the path. A flag makes sure the entry hole is spawned once per dive.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

public class TrainMoveEffects : MonoBehaviour
{
	[SerializeField]
	[NotNull]
	[Tooltip("Effect spawned when going undergound")]
	private GameObject m_entryHole;
	[SerializeField]
	[Tooltip("How many seconds after train starts moving spawn entry hole")]
	private float m_entryDelayTime;
	[SerializeField]
	[Tooltip("How much ahead place entry hole, in meters")]
	private float m_entryOffset;
	[SerializeField]
	[NotNull]
	[Tooltip("Effect spawned when going onto surface")]
	private GameObject m_exitHole;
	[SerializeField]
	[Tooltip("How many seconds ahead spawn exit hole")]
	private float m_exitAheadTime = 5f;
	[SerializeField]
	[Tooltip("How much ahead place exit hole, in meters")]
	private float m_exitOffset;
	[SerializeField]
	[NotNull]
	[Tooltip("Trail effect placed repeatedly when moving on surface")]
	private GameObject[] m_terrainTrails;
	[SerializeField]
	[Tooltip("How much ahead place terrain trail, in meters")]
	private float m_terrainTrailOffset = 17f;
	[SerializeField]
	[Tooltip("Distance between two terrain trail objects, in meters")]
	private float m_terrainTrailStep = 10f;
	private Train m_train;
	/// <summary>
	/// Set by Start when a trail already sits at the dive point, and again after the entry hole is
	/// spawned. Cleared whenever the train is at or before the dive point.
	/// </summary>
	private bool m_hasEntryHole;
	private bool m_hasStarted;
	private void Awake()
	{
		m_train = GetComponent<Train>();
	}
	private void OnEnable()
	{
		if(m_train)
		{
			m_train.PositionChanged += OnPositionChanged;
		}
	}
	private void OnDisable()
	{
		if(m_train)
		{
			m_train.PositionChanged -= OnPositionChanged;
		}
	}
	/// <summary>
	/// A trail object within 0.0001 squared meters (1 cm) of the dive point counts as an existing
	/// entry hole, so no second one is spawned.
	/// </summary>
	private void Start()
	{
		m_hasStarted = true;
		Vector3 divePosition = m_train.Path.GetPoint(m_train.Path.DivePosition, m_train.transform, out _);
		foreach(TrainTrail trail in TrainTrail.Instances)
		{
			Vector3 length = trail.transform.position - divePosition;
			if(length.sqrMagnitude < 0.0001f)
			{
				m_hasEntryHole = true;
				return;
			}
		}
	}
	private void OnPositionChanged()
	{
		// Effects are spawned only on the server, and only after Start has set the entry-hole
		// flag.
		if(!m_hasStarted || !NetworkServer.active)
		{
			return;
		}
		// Between start and dive the train is surfacing, and past the dive point it is heading
		// underground. A position exactly at the dive point, or at or before the start, falls to
		// the last branch, which only resets the flag.
		if(m_train.Position > m_train.Path.StartPosition && m_train.Position < m_train.Path.DivePosition)
		{
			OnSurfacing();
			m_hasEntryHole = false;
		}
		else if(m_train.Position > m_train.Path.DivePosition)
		{
			OnGoingUnderground();
		}
		else
		{
			m_hasEntryHole = false;
		}
	}
	private void OnSurfacing()
	{
		// The exit hole's trigger point leads the train by the distance covered in m_exitAheadTime
		// plus a fixed offset: at 4 m/s, 5 s and an offset of 2, it is 22 m ahead.
		PlaceTrail(m_exitHole, m_train.Position, m_train.Path.SurfacePosition, m_exitAheadTime * m_train.Speed + m_exitOffset);
		PlaceTrailRepeat(m_terrainTrails, m_train.Position, m_train.Path.SurfacePosition, m_terrainTrailOffset, m_terrainTrailOffset, m_terrainTrailStep);
	}
	private void OnGoingUnderground()
	{
		// Waits until the train, less the delay distance plus the offset, is past the dive point:
		// with a 2 s delay, 5 m/s and an offset of 0, the hole appears once the position exceeds
		// 10.
		if(!m_hasEntryHole && m_train.Position - m_entryDelayTime * m_train.Speed + m_entryOffset > m_train.Path.DivePosition)
		{
			PlaceTrail(m_entryHole, m_train.Path.DivePosition);
			m_hasEntryHole = true;
		}
	}
	/// <summary>
	/// Fires only in the frame when the offset train point crosses trailPosition; the window is the
	/// distance moved this frame. At 10 m/s and 0.02 s, a trail at -30 is placed when the offset
	/// point lies in (-30, -29.8].
	/// </summary>
	private bool PlaceTrail(GameObject prefab, float trainPosition, float trailPosition, float trailOffset)
	{
		trainPosition += trailOffset;
		if(trainPosition - m_train.Speed * Time.deltaTime <= trailPosition && trainPosition > trailPosition)
		{
			PlaceTrail(prefab, trailPosition);
			return true;
		}
		return false;
	}
	private void PlaceTrail(GameObject prefab, float trailPosition)
	{
		Vector3 pos = m_train.Path.GetPoint(trailPosition, m_train.transform, out Vector3 dir);
		Quaternion rot = Quaternion.LookRotation(dir, Vector3.up);
		Cleanup(m_train.Location.transform, pos);
		if(prefab)
		{
			UnityEngine.Object.Instantiate(prefab, pos, rot, m_train.Location.transform);
		}
	}
	/// <summary>
	/// Destroys, after delay seconds, only trail objects older than minAge seconds within
	/// distanceThreshold of the new spot. Squared distances are compared, which avoids square
	/// roots.
	/// </summary>
	private static void Cleanup(Transform container, Vector3 pos, float distanceThreshold = 5f, float delay = 5f, float minAge = 10f)
	{
		float distanceSq = distanceThreshold * distanceThreshold;
		for(int i = container.childCount - 1; i >= 0; i--)
		{
			if(container.GetChild(i).TryGetComponentSafe(out TrainTrail trail) && Time.time - trail.SpawnTime > minAge && (trail.transform.position - pos).sqrMagnitude < distanceSq)
			{
				UnityEngine.Object.Destroy(trail.gameObject, delay);
			}
		}
	}
	private void PlaceTrailRepeat(GameObject[] prefabs, float trainPosition, float trailStartPos, float trailEndPos, float trailOffset, float distance)
	{
		if(prefabs == null || prefabs.Length == 0)
		{
			return;
		}
		trainPosition += trailOffset;
		// index counts the steps already passed at last frame's position, and the candidate is the
		// next step mark. With start -50, step 10 and an offset point of -24 after moving 0.2:
		// floor((−24+50−0.2)/10) = 2, so the candidate is -20, which PlaceTrail accepts only once
		// the point crosses -20.
		int index = Mathf.FloorToInt((trainPosition - trailStartPos - m_train.Speed * Time.deltaTime) / distance);
		float trailPos = trailStartPos + (float)(index + 1) * distance;
		if(trailPos >= trailStartPos && trailPos < trailEndPos)
		{
			// The prefab is chosen from the array by step index, so successive trails cycle
			// through the variants.
			int prefabIndex = MathUtil.Mod(index, prefabs.Length);
			PlaceTrail(prefabs[prefabIndex], trainPosition, trailPos, 0f);
		}
	}
}
