/*
 * Refreshes every tracked nav mesh link's transform each time the parent train reports a position
 * change. The handler delegate is created once in Awake, so the same instance is added and
 * removed.
 */
using System;

using UnityEngine;
using Unity.AI.Navigation;

public class TrainNavMeshLinkUpdate : MonoBehaviour
{
	[SerializeField]
	[ValidateChildComponents]
	private NavMeshLinkTracking[] m_links = EmptyArray<NavMeshLinkTracking>.Value;
	private Train m_train;
	private Action m_updateState;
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
		}
	}
	private void OnDisable()
	{
		if(m_train)
		{
			m_train.PositionChanged -= m_updateState;
		}
	}
	private void UpdateState()
	{
		foreach(NavMeshLinkTracking link in m_links)
		{
			link.UpdateTransform();
		}
	}
}
