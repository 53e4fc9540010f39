/*
 * Records the object's local position and rotation when it awakes and restores both each time the
 * component is disabled.
 */
using UnityEngine;

public class ResetTransform : MonoBehaviour
{
#pragma warning disable 0649

	Vector3 m_initialPosition;
	Quaternion m_initialRotation;
#pragma warning restore 0649

	void Awake()
	{
		m_initialPosition = transform.localPosition;
		m_initialRotation = transform.localRotation;
	}

	void OnDisable()
	{
		transform.localPosition = m_initialPosition;
		transform.localRotation = m_initialRotation;
	}
}
