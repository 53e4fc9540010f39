/*
 * Each frame, rotates the target about m_rotationAxis by the train's travel heading, measured as a
 * signed angle from up, plus m_angleOffset. For example, a heading of (1,0) gives -90 degrees plus
 * the offset.
 */
using UnityEngine;

public class DrillshipTravelRotation : MonoBehaviour
{
	[NotNull]
	[SerializeField]
	private Transform m_target;

	[SerializeField]
	private Vector3 m_rotationAxis = Vector3.forward;

	[SerializeField]
	private float m_angleOffset;

	private Train m_train;

	private void Awake()
	{
		m_train = GetComponentInParent<Train>();
	}

	private void Update()
	{
		if (m_train != null)
		{
			float angle = m_angleOffset + Vector2.SignedAngle(Vector2.up, m_train.TravelHeading);
			m_target.localRotation = Quaternion.AngleAxis(angle, m_rotationAxis);
		}
	}
}
