using UnityEngine;

public class NavMeshMovementVelocityToggle : MonoBehaviour
{
	[NotNull]
	[Tooltip("Object enabled when moving fast")]
	[SerializeField]
	private GameObject m_fast;

	[NotNull]
	[SerializeField]
	private NavMeshMovement m_movement;

	[SerializeField]
	private float m_minAngularVelocity;

	[SerializeField]
	private float m_minLinearVelocity;

	private Quaternion m_previousRotation = Quaternion.identity;

	private void Update()
	{
		Quaternion rotation = m_movement.Agent.transform.rotation;
		float num = Mathf.Abs(Quaternion.Angle(m_previousRotation, rotation));
		m_previousRotation = rotation;
		float num2 = num / Time.deltaTime;
		float num3 = (m_movement.isActiveAndEnabled ? m_movement.Velocity.sqrMagnitude : 0f);
		m_fast.SetActive(num2 > m_minAngularVelocity || num3 > m_minLinearVelocity * m_minLinearVelocity);
	}
}
