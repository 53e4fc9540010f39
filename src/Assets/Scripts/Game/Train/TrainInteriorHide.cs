/*
 * Shows or hides a train's interior by switching two object groups, re-checking on each
 * TrainStateChanged event of the parent Train found in Awake.
 */
using UnityEngine;

public class TrainInteriorHide : MonoBehaviour
{
	[SerializeField, NotNull, Tooltip("Objects hidden when interior is hidden")]
	private Object[] m_hiddenObjects = EmptyArray<Object>.Value;

	[SerializeField, NotNull, Tooltip("Objects shown when interior is hidden")]
	private Object[] m_shownObjects = EmptyArray<Object>.Value;

	private Train m_train;

	private System.Action m_updateState;

	[Display(21)]
	private bool Editor_IsInteriorVisible => IsInteriorVisible(GetComponentInParent<Train>());

	/// <summary>
	/// Visible with no train, when the state has neither the Surface nor the Depot flag, or when a
	/// player is on board; a surfaced train with nobody aboard hides it.
	/// </summary>
	public bool IsInteriorVisible(Train train)
	{
		return train == null || (train.State & (TrainState.Surface | TrainState.Depot)) == 0 ||
			train.Wagons.HasPlayerOnBoard();
	}

	private void Awake()
	{
		m_train = GetComponentInParent<Train>();
		// The delegate is cached so the same instance is subscribed and unsubscribed.
		m_updateState = UpdateState;
	}

	private void OnEnable()
	{
		if (m_train != null)
		{
			m_train.TrainStateChanged += m_updateState;
			UpdateState();
		}
	}

	private void OnDisable()
	{
		if (m_train != null)
		{
			m_train.TrainStateChanged -= m_updateState;
		}

		// With no train, or a train still active, the interior is left visible.
		UpdateState(m_train == null || m_train.gameObject.activeInHierarchy);
	}

	private void UpdateState()
	{
		UpdateState(IsInteriorVisible(m_train));
	}

	private void UpdateState(bool interiorVisible)
	{
		Extensions.SetActive(m_hiddenObjects, interiorVisible);
		Extensions.SetActive(m_shownObjects, !interiorVisible);
	}
}
