/*
 * Every frame, compares the parent TrainRuntime's HealthLevel with a threshold. At or above it,
 * m_active objects are shown and m_inactive hidden; below it, or with no TrainRuntime, the sets
 * swap.
 */
using UnityEngine;

public class TrainDamageActivation : MonoBehaviour
{
	[SerializeField, Tooltip("Objects will be active when train health is higher than this value.")]
	private float m_requiredHealth = 0.5f;

	[SerializeField, Tooltip("Objects which are activate when train is in state(s) selected above.")]
	private Object[] m_active = EmptyArray<Object>.Value;

	[SerializeField, Tooltip("Objects which are inactive when train is in state(s) selected above.")]
	private Object[] m_inactive = EmptyArray<Object>.Value;

	private TrainRuntime m_train;

	[Display("IsActive", "Whether object should be active in current train state or not.")]
	private bool Editor_IsStateActive => IsStateActive(GetComponentInParent<TrainRuntime>());

	public bool IsStateActive(TrainRuntime train)
	{
		// The comparison is inclusive: with the default 0.5, a HealthLevel of exactly 0.5
		// activates m_active.
		return train != null && train.HealthLevel >= m_requiredHealth;
	}

	private void Awake()
	{
		m_train = GetComponentInParent<TrainRuntime>();
	}

	private void Update()
	{
		UpdateState();
	}

	private void UpdateState()
	{
		bool enabled = IsStateActive(m_train);
		Extensions.SetActive(m_active.OrEmpty(), enabled);
		Extensions.SetActive(m_inactive.OrEmpty(), !enabled);
	}
}
