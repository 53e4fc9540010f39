/*
 * While enabled, samples the train's travel position and level every m_period seconds and keeps
 * only changes. Every m_sendEventPeriod seconds it queues the samples as a DrillPosition event in
 * GameAnalyticsSender, with time since enable as the value. OnDisable sends a last batch marked
 * MapClosed. The train is looked up lazily from the parent UiContext.
 */
using System.Collections.Generic;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class GameAnalyticsTravel : MonoBehaviour
{
	[SerializeField, Tooltip("How often is the drillship position noted")]
	private float m_period = 3f;
	
	[SerializeField, Tooltip("How often is the game analytics event send")]
	private float m_sendEventPeriod = 120f;
	
	private float m_elapsedTime;
	private float m_elapsedPeriodTime;
	private int m_eventNumber;
	private float m_drivingTime;
	private DrillshipMapPosition m_lastPosition;
	private List<DrillshipMapPosition> m_positions = new List<DrillshipMapPosition>();

	private UiContext m_context;
	private Train m_train;

	private void Awake()
	{
		m_context = GetComponentInParent<UiContext>();
	}

	private void OnEnable()
	{
		m_train = null;
		m_eventNumber = 0;
		m_drivingTime = 0f;
		m_elapsedPeriodTime = 0f;
		// Starting at the full period makes the first sample happen on the first frame a train is
		// found.
		m_elapsedTime = m_period;
	}

	private void OnDisable()
	{
		if (!GameAnalytics.IsActive || !Options.Instance.Analytics)
		{
			return;
		}
		
		SendEvent(true);
	}

	private void Update()
	{
		if (!GameAnalytics.IsActive || !Options.Instance.Analytics)
		{
			return;
		}
		
		m_elapsedTime += Time.deltaTime;
		m_elapsedPeriodTime += Time.deltaTime;
		// Counts all enabled time while analytics is on, whether the train moves or not.
		m_drivingTime += Time.deltaTime;

		if (m_train == null && m_context != null && m_context.Context != null)
		{
			m_train = m_context.Context.GetComponentInParent<Train>();
		}
		
		if (m_train != null && m_elapsedTime >= m_period)
		{
			m_elapsedTime = 0f;
			var position = new DrillshipMapPosition()
			{
				position = m_train.TravelPosition,
				level = m_train.TravelLevel
			};
			// Only a repeat of the last kept sample is skipped; m_lastPosition survives
			// re-enables.
			if (position != m_lastPosition)
			{
				m_positions.Add(position);
				m_lastPosition = position;
			}
		}

		if (m_elapsedPeriodTime >= m_sendEventPeriod)
		{
			SendEvent(false);
			m_elapsedPeriodTime = 0f;
		}
	}

	private void SendEvent(bool lastEvent)
	{
		using (var dim = GameAnalytics.TmpCustomFields.Temporary())
		{
			for (var i = 0; i < m_positions.Count; i++)
			{
				GameAnalytics.TmpCustomFields.Add(i.ToString(), JsonUtility.ToJson(m_positions[i]));    
			}

			// && binds tighter than ||: send when more than one field is present, or on the
			// closing call once an event has already gone out this enable.
			if (GameAnalytics.TmpCustomFields.Count > 1 || lastEvent && m_eventNumber > 0)
			{
				m_eventNumber++;
				var data = new GameAnalyticsEventData();
				data.custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields);
				data.event_id = "DrillPosition";
				data.value = m_drivingTime;
				data.message = lastEvent ? "MapClosed" : null;
				GameAnalyticsSender.AddData(ref data);
			}
		}
		
		// Samples are dropped even when nothing was sent.
		m_positions.Clear();
	}
}
