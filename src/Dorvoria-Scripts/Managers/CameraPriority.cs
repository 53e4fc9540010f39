/*
 * Picks one active camera among the CameraPriority instances: the active one has its Camera and
 * toggled objects enabled and its disabled objects turned off, and every other instance is set the
 * opposite way. All instances share one static active slot. The first instance to be enabled takes
 * it directly; each later one starts disabled and calls Refresh, which moves the slot to the
 * deepest camera on the same target display. When the active instance is disabled while its scene
 * is still loaded, Refresh runs again to pick a successor.
 */
using System.Collections.Generic;
using Rock.Attributes;
using UnityEngine;

/// <summary>
/// Used for having multiple cameras in the scene and deciding which of them should be used - similarly to Audio things.
/// </summary>
[RequireComponent(typeof(Camera))]
public class CameraPriority : TrackingBehaviour<CameraPriority>
{
	[SerializeField]
	[Tooltip("Other objects which gets enabled and disabled with camera (e.g. AudioListener)")]
	private List<Object> m_toggledObjects = new List<Object>();

	[SerializeField]
	[Tooltip("Other objects which gets disabled when camera is enabled")]
	private List<Object> m_disabledObjects = new List<Object>();

	private static CameraPriority m_active;

	private Camera m_camera;

	public List<Object> ToggledObjects => m_toggledObjects;

	public List<Object> DisabledObjects => m_disabledObjects;

	public Camera Camera => m_camera;

	public static CameraPriority Active => m_active;

	/// <summary>
	/// Falls back to Camera.main when no instance is active or the active one's camera has been
	/// destroyed.
	/// </summary>
	public static Camera GetActiveCamera(int display = 0)
	{
		if (m_active != null && m_active.Camera != null)
		{
			return m_active.Camera;
		}
		return Camera.main;
	}

	private void Awake()
	{
		m_camera = GetComponent<Camera>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (m_active == null)
		{
			m_active = this;
			Enable(value: true);
		}
		else
		{
			Enable(value: false);
			Refresh();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// Skipped while the scene is unloading, so no successor is picked.
		if (m_active == this && base.gameObject.scene.isLoaded)
		{
			Refresh();
		}
	}

	private void Enable(bool value)
	{
		m_camera.enabled = value;
		m_toggledObjects.AsSpan().SetActive(value);
		m_disabledObjects.AsSpan().SetActive(!value);
	}

	private void Refresh()
	{
		CameraPriority cameraPriority = null;
		float topDepth = float.MinValue;
		// Only cameras on this camera's target display compete. The >= means that among equal
		// depths the last one found wins: depths 0, 1, 1 pick the third.
		foreach (CameraPriority instance in Instances)
		{
			if (instance.m_camera.targetDisplay == m_camera.targetDisplay && instance.m_camera.depth >= topDepth)
			{
				cameraPriority = instance;
				topDepth = instance.m_camera.depth;
			}
		}
		// The Enable calls are made only when the winner changes.
		if (cameraPriority != m_active)
		{
			if (m_active != null)
			{
				m_active.Enable(value: false);
			}
			m_active = cameraPriority;
			if (m_active != null)
			{
				m_active.Enable(value: true);
			}
		}
	}
}
