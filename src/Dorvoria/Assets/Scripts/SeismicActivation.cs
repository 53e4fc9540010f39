/*
 * Each frame compares island seismic activity with the inclusive window From..To and switches
 * Targets on or off. Outside the window, targets are deactivated every frame. Inside it, they are
 * activated every frame, or with ActivateOnTransitionOnly only on the frame activity enters the
 * window from outside it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Activates and deactivates objects depending on Island seismic activity
/// </summary>
public class SeismicActivation : MonoBehaviour
{
	[Range(0,1), Tooltip("When seismic activity is between From and To, targets will be enabled")]
	public float From = 0.4f;
	[Range(0,1), Tooltip("When seismic activity is between From and To, targets will be enabled")]
	public float To = 0.6f;
	[Tooltip("When enabled, objects gets activated only when seismic activity crosses threshold")]
	public bool ActivateOnTransitionOnly;
	public Object[] Targets;
	
	private IslandSeismicActivity m_activity;
	/// <summary>
	/// This starts at 0. If From is 0, the first frame already counts as inside the window, so
	/// transition-only mode does not activate targets on that frame.
	/// </summary>
	private float m_lastActivity;


	private bool IsEnabled(float value)
	{
		return value >= From && value <= To;
	}

	private void Start()
	{
		m_activity = Island.Current.GetComponent<IslandSeismicActivity>();
	}

	private void Update()
	{
		if (IsEnabled(m_activity.Activity)) {
			// Activation happens only when the previous frame's activity was outside the window,
			// for example when activity goes from 0.3 to 0.45 with the default window.
			if (!ActivateOnTransitionOnly || !IsEnabled(m_lastActivity)) {
				((ReadOnlySpan<Object>)Targets).SetActive(true);
			}
		} else {
			((ReadOnlySpan<Object>)Targets).SetActive(false);
		}

		m_lastActivity = m_activity.Activity;
	}
}
