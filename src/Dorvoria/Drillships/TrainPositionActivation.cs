/*
 * Toggles two sets of objects from a train's state and its position along the path. The activated
 * set is on, and the deactivated set off, when the state matches the running-state mask (or the
 * final-state mask once the train has finished) and the position lies in the start–end window.
 * Each end of the window is measured from the dive point or the surfacing point, plus a distance
 * and a speed-scaled time offset. The check runs again on every position or state change while
 * enabled, and the window is drawn as gizmos when selected.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

public class TrainPositionActivation : MonoBehaviour
{
	public enum Origin
	{
		SurfaceEntry,
		SurfaceExit
	}
	[SerializeField]
	[EnumFlag]
	[Tooltip("Objects will be active when train is in these in-progress states (not finished transitions).")]
	private TrainState m_runningStates = (TrainState)(-1);
	[SerializeField]
	[EnumFlag]
	[Tooltip("Objects will be active when train is in these final states (finished transitions).")]
	private TrainState m_finalStates = (TrainState)(-1);
	/// <summary>
	/// Keeps values saved under the old field name.
	/// </summary>
	[SerializeField]
	[Space]
	[FormerlySerializedAs("m_objects")]
	[Tooltip("Objects which are activate when train is in state(s) selected above.")]
	private UnityEngine.Object[] m_activatedObjects = EmptyArray<UnityEngine.Object>.Value;
	[SerializeField]
	[Tooltip("Objects which are inactive when train is in state(s) selected above.")]
	private UnityEngine.Object[] m_deactivatedObjects = EmptyArray<UnityEngine.Object>.Value;
	[SerializeField]
	[Space]
	private Origin m_startOrigin;
	[SerializeField]
	[Tooltip("Distance offset in meters on the curve")]
	private float m_startOffset;
	[SerializeField]
	[Tooltip("Time offset in seconds on the curve")]
	private float m_startTimeOffset;
	[SerializeField]
	private Origin m_endOrigin;
	[SerializeField]
	[Tooltip("Distance offset in meters on the curve")]
	private float m_endOffset;
	[SerializeField]
	[Tooltip("Time offset in seconds on the curve")]
	private float m_endTimeOffset;
	private Train m_train;
	private Action m_updateState;
	[Display("IsActive", "Are we in active state based on conditions above?")]
	private bool Editor_IsStateActive
	{
		get
		{
			return IsActivated(GetComponentInParent<Train>());
		}
	}
	public float StartPosition
	{
		get
		{
			return GetPosition(m_train, m_train, m_startOrigin, m_startOffset, m_startTimeOffset);
		}
	}
	public float EndPosition
	{
		get
		{
			return GetPosition(m_train, m_train, m_endOrigin, m_endOffset, m_endTimeOffset);
		}
	}
	private void Awake()
	{
		m_train = GetComponentInParent<Train>();
		m_updateState = UpdateState;
	}
	private void OnEnable()
	{
		if(m_train)
		{
			m_train.PositionChanged += m_updateState;
			m_train.TrainStateChanged += m_updateState;
			// Applies the current result at once instead of waiting for the first event.
			UpdateState();
		}
	}
	private void OnDisable()
	{
		if(m_train)
		{
			m_train.PositionChanged -= m_updateState;
			m_train.TrainStateChanged -= m_updateState;
		}
	}
	public bool IsActivated(Train train)
	{
		if(!IsActivatedByState(train))
		{
			return false;
		}
		return IsActivatedByPosition(train);
	}
	private bool IsActivatedByState(Train train)
	{
		if(train)
		{
			TrainState state = train.State;
			// HasFinished picks which mask applies, and any shared bit activates.
			if(((train.HasFinished ? m_finalStates : m_runningStates) & state) != 0)
			{
				return true;
			}
		}
		return false;
	}
	private bool IsActivatedByPosition(Train train)
	{
		if(!train)
		{
			return false;
		}
		float start = StartPosition;
		float end = EndPosition;
		float position = train.Position;
		// When start is after end the window wraps: start 50 and end -20 cover positions from 50
		// up and below -20. Equal ends take this branch and match every position.
		if(start < end)
		{
			return position >= start && position < end;
		}
		return position >= start || position < end;
	}
	private void UpdateState()
	{
		bool state = IsActivated(m_train);
		Extensions.SetActive(ArrayHelper.OrEmpty(m_activatedObjects), state);
		Extensions.SetActive(ArrayHelper.OrEmpty(m_deactivatedObjects), !state);
	}
	private static float GetPosition(Train train, Train trainMovement, Origin origin, float offset, float timeOffset)
	{
		// SurfaceEntry measures from 0, the dive point, and SurfaceExit from the path's surfacing
		// position, falling back to 0 with no train. The time offset adds speed times seconds: an
		// exit at -40 with offset 5, speed 4 and 2 s gives -27.
		return ((origin == Origin.SurfaceEntry || !train) ? 0f : train.Path.SurfacePosition) + offset + ((timeOffset != 0f && (bool)trainMovement) ? (trainMovement.Speed * timeOffset) : 0f);
	}
	private void OnDrawGizmosSelected()
	{
		Train drillship = GetComponentInParent<Train>();
		if((bool)drillship && base.isActiveAndEnabled)
		{
			TrainWagons wagons = drillship.GetComponent<TrainWagons>();
			float start = GetPosition(drillship, drillship, m_startOrigin, m_startOffset, m_startTimeOffset);
			float end = GetPosition(drillship, drillship, m_endOrigin, m_endOffset, m_endTimeOffset);
			// Nothing is drawn for equal ends, even though equal ends make the runtime check match
			// every position.
			if(start == end)
			{
				return;
			}
			Vector3 verOffset = Vector3.up * wagons.TrackHeight;
			Vector3 headOffset = verOffset + Vector3.up * 5f;
			Vector3 startPos = drillship.Path.GetPoint(start);
			Vector3 endPos = drillship.Path.GetPoint(end);
			// Path points are in train-local space, so the gizmo matrix is set to the train's
			// transform.
			Gizmos.matrix = drillship.transform.localToWorldMatrix;
			Gizmos.color = Color.green;
			CurveLineEnumerator enumerator = drillship.Path.Curve.Tessellate().Segments;
			while(enumerator.MoveNext())
			{
				// Tessellation distances are curve distances; they are shifted into train
				// coordinates to compare with the window, using the same wrap rule as the runtime
				// check.
				float distance = enumerator.Distance - drillship.Path.Curve.NegativeLength;
				CurveLineEnumerator.Line segment = enumerator.Current;
				if(start < end ? (distance >= start && distance < end) : (distance >= start || distance < end))
				{
					Gizmos.DrawLine(segment.Start + headOffset, segment.End + headOffset);
				}
			}
			Gizmos.DrawLine(startPos + verOffset, startPos + headOffset);
			Gizmos.DrawSphere(startPos + headOffset, 2f);
			Gizmos.color = Color.red;
			Gizmos.DrawLine(endPos + verOffset, endPos + headOffset);
			Gizmos.DrawSphere(endPos + headOffset, 2f);
		}
	}
}
