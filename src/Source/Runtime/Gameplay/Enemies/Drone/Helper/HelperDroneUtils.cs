/*
 * Offers helper drone UI two actions: a server-only recall that also posts a system chat message
 * for the given player, and a HUD notification naming the drone when its target's team is a player
 * team.
 */
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Various methods used by helper drone UI and interaction components.
/// </summary>
public class HelperDroneUtils : MonoBehaviour
{
	[SerializeField, NotNull]
	private HelperDrone m_drone;

	[SerializeField, NotNull]
	private HudNotification m_notification;

	private void Reset()
	{
		TryGetComponent(out m_drone);
	}

	public void Return(GameObject player)
	{
		// The recall does nothing on clients, when the drone has no module, or when it has no
		// destination.
		if (NetworkServer.active && m_drone.Module != null && m_drone.HasDestination)
		{
			m_drone.Return();
			m_drone.Module.AddSystemChatMessage(false, player);
		}
	}

	public void PlayDeathNotification()
	{
		if (m_drone.Target.Team.IsPlayer())
		{
			HudNotifications.Add(m_notification, m_drone.Name);
		}
	}
}
