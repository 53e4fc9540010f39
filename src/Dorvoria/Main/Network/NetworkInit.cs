/*
 * Activates the server list of objects and deactivates the client list when a network server is
 * running, and does the reverse otherwise.
 */
using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class NetworkInit : NetworkBehaviour {
	[NotNull]
	[SerializeField]
	[Tooltip("Components active on server")]
	private Object[] m_serverComponents = Array.Empty<Object>();

	[NotNull]
	[SerializeField]
	[Tooltip("Components active on clients")]
	private Object[] m_clientComponents = Array.Empty<Object>();

	/// <summary>
	/// The check runs on each enable, so the sets are chosen again whenever the component is
	/// re-enabled.
	/// </summary>
	private void OnEnable() {
		((ReadOnlySpan<Object>)m_serverComponents).SetActive(NetworkServer.active);
		((ReadOnlySpan<Object>)m_clientComponents).SetActive(!NetworkServer.active);
	}
}
