/*
 * Fires m_onEnable when the first collider on a masked layer enters this trigger, and m_onDisable
 * when the last such collider leaves. A set of the colliders inside decides first and last, and
 * colliders on other layers are ignored.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using System;

public class ColliderTrigger : MonoBehaviour
{
	[SerializeField]
	private LayerMask m_colliderMask;
	[SerializeField]
	private UnityEvent m_onEnable;
	[SerializeField]
	private UnityEvent m_onDisable;

	[Validate("Collider component set as trigger is missing on the game object")]
	public bool HasTrigger => GetComponents<Collider>().Filter(collider => collider.isTrigger).Length != 0;

	private HashSet<Collider> m_collidersInside = new (4);

	private void OnTriggerEnter(Collider collider)
	{
		if (m_colliderMask.Contains(collider.gameObject.layer) && IsFirstToEnter(collider))
		{
			m_onEnable.Invoke();
		}
	}

	private void OnTriggerExit(Collider collider)
	{
		if (m_colliderMask.Contains(collider.gameObject.layer) && IsLastToExit(collider))
		{
			m_onDisable.Invoke();
		}
	}

	/// <summary>
	/// Add returns false for a collider already inside, so a repeated enter does not fire again.
	/// </summary>
	private bool IsFirstToEnter(Collider collider) => m_collidersInside.Add(collider) && m_collidersInside.Count == 1;

	/// <summary>
	/// Remove returns false for a collider never added, so an unmatched exit cannot fire
	/// m_onDisable.
	/// </summary>
	private bool IsLastToExit(Collider collider) => m_collidersInside.Remove(collider) && m_collidersInside.Count == 0;
}
