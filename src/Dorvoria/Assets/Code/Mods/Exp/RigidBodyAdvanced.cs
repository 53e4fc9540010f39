/*
 * On enable, applies the configured maximum linear velocity to the referenced Rigidbody unless it
 * is negative; the body's current limit is exposed for inspection.
 */
using UnityEngine;

public class RigidBodyAdvanced : MonoBehaviour
{
	[NotNull, SerializeField]
	Rigidbody m_body;

	[SerializeField, Tooltip("Maximum linear velocity of the attached rigid body. Will be ignored if negative.")]
	float m_maxLinearVelocity = -1f;

#pragma warning disable UNT0006
	[Display]
	float CurrentMaxLinearVelocity => m_body != null ? m_body.maxLinearVelocity : 0f;
#pragma warning restore UNT0006

	void OnEnable()
	{
		if (m_body != null && m_maxLinearVelocity >= 0f)
		{
			m_body.maxLinearVelocity = m_maxLinearVelocity;
		}
	}
}
