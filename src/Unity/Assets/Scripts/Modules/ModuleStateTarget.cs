/*
 * Moves the module's Target aim point and radius between two poses whenever the packable module's
 * state changes. The closed pose is read from the Target in Awake; the open pose is serialized.
 * Reset derives a default open point three units out along the module's exterior direction and
 * half a unit down.
 */
using UnityEngine;

public class ModuleStateTarget : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private PackableModule m_module;

	[NotNull]
	[SerializeField]
	private Target m_target;

	[SerializeField]
	private Vector3 m_openAimPoint = Vector3.zero;

	[SerializeField]
	private float m_openRadius = 0.75f;

	private Vector3 m_closedAimPoint;

	private float m_closedRadius;

	private void Reset()
	{
		base.transform.TryGetComponent<Target>(out m_target);
		base.transform.TryGetComponent<PackableModule>(out m_module);
		m_closedAimPoint = m_target.LocalAimPoint;
		m_closedRadius = m_target.Radius;
		m_openAimPoint = m_closedAimPoint + AxisFlagsExtensions.ToVector(m_module.Module.ExteriorDirection) * 3f + Vector3.down * 0.5f;
		m_openRadius = 0.75f;
	}

	private void Awake()
	{
		m_closedAimPoint = m_target.LocalAimPoint;
		m_closedRadius = m_target.Radius;
		m_module.StateChanged += OnStateChanged;
	}

	private void OnStateChanged(bool targetStateChanged)
	{
		// Only Running and StandBy count as open; Opening, Closing and Closed all use the closed
		// pose.
		bool open = m_module.CurrentState == PackableState.Running || m_module.CurrentState == PackableState.StandBy;
		m_target.SetLocalAimPoint(open ? m_openAimPoint : m_closedAimPoint, open ? m_openRadius : m_closedRadius);
	}

	public void OnDrawGizmosSelected()
	{
		Gizmos.matrix = base.transform.localToWorldMatrix;
		Gizmos.color = Color.magenta;
		if (!base.isActiveAndEnabled)
		{
			Gizmos.color = Color.grey;
		}
		Gizmos.DrawWireSphere(m_openAimPoint, m_openRadius);
		Gizmos.DrawWireSphere(m_openAimPoint, 0.1f);
	}
}
