/*
 * Hands the object's transform and its wheels to WheelTiltingSystem so the body tilts to follow
 * the ground. This only happens while the component is enabled on an active server. OnEnable
 * registers the transform and keeps the returned handle. OnDisable removes the registration and
 * clears the handle, but only if OnEnable actually registered it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

public class NavMeshAgentTilting : MonoBehaviour
{
	[Tooltip("Height from which to make the raycast")]
	[SerializeField]
	private float m_upDistance = 0.5f;

	[Tooltip("The length of the raycast (the m_upDistance is included automaticaly, you don't need to count with it here)")]
	[SerializeField]
	private float m_rayLength = 0.5f;

	[Tooltip("Maximum rotation speed in degrees per second")]
	[SerializeField]
	private float m_maxRotationSpeed = 180f;

	[Tooltip("Maximum tilt in degrees")]
	[SerializeField]
	private float m_maxTiltAngle = 30f;

	[NotNull]
	[SerializeField]
	private Transform[] m_wheels = EmptyArray<Transform>.Value;

	[NotNull]
	[SerializeField]
	private NavMeshAgent m_agent;

	private RemapTable.Handle m_handle;

	private bool m_wasEnabled;

	[Validate("Component is designed for use with 4 wheels")]
	protected bool ValidateWheelCount => this.m_wheels.Length == 4;

	public float UpDistance => this.m_upDistance;

	public ArrayReader<Transform> Wheels => this.m_wheels;

	protected void OnEnable()
	{
		if (NetworkServer.active)
		{
			this.m_wasEnabled = true;
			// The agent no longer sets its own up axis, so it does not fight the tilt applied by
			// the system.
			this.m_agent.updateUpAxis = false;
			this.m_handle = WheelTiltingSystem.Add(base.transform, this.m_wheels, this.m_upDistance, this.m_rayLength, this.m_maxRotationSpeed, this.m_maxTiltAngle);
		}
	}

	protected void OnDisable()
	{
		// On a client nothing was registered, so there is nothing to remove.
		if (this.m_wasEnabled)
		{
			this.m_wasEnabled = false;
			WheelTiltingSystem.Remove(this.m_handle);
			this.m_handle = default(RemapTable.Handle);
		}
	}
}
