/*
 * On each physics step, pushes a ragdoll element's rigid body with a force and an application
 * point that are given in the body's local space and turned into world space first; the gizmo
 * marks that point.
 */
using UnityEngine;

public class Force : MonoBehaviour
{
	[Tooltip("Force in local space of the rigid body")]
	[SerializeField]
	private Vector3 m_localForce = Vector3.zero;

	[SerializeField]
	private Vector3 m_localOffset = Vector3.zero;

	[SerializeField]
	[NotNull]
	private RagdollElement m_element;

	[SerializeField]
	private ForceMode m_forceMode;

	private void FixedUpdate()
	{
		// Skips the step while the element has no body.
		if ((Object)m_element.Body != (Object)null)
		{
			Vector3 force = m_element.Body.transform.TransformVector(m_localForce);
			Vector3 position = m_element.Body.transform.TransformPoint(m_localOffset);
			m_element.Body.AddForceAtPosition(force, position, m_forceMode);
		}
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(m_element.transform.TransformPoint(m_localOffset), 0.25f);
	}
}
