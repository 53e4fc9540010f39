/*
 * Broadcasts a small UDP packet once per real-time second to the configured port while the
 * networking server is active, so LAN clients can find it. The packet holds the game server's
 * Steam id, the application version and the server name, written with BinaryWriter in that order.
 */
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;

public class LanDiscoveryServer : MonoBehaviour
{
		[SerializeField] private int m_udpPort = 27017;
		[SerializeField] private string m_serverName = "Dorvoria test";

		private UdpClient m_client;
		private byte[] m_playload;
		private IPEndPoint m_target; // The broadcast data endpoint

		private void OnEnable()
		{
				m_target = new IPEndPoint(IPAddress.Broadcast, m_udpPort);
				StartCoroutine(UpdateDiscovery());
		}

		private void OnDisable()
		{
				StopAllCoroutines();
				if (m_client != null)
				{
						m_client.Dispose();
						m_client = null;
				}
		}

		private IEnumerator UpdateDiscovery()
		{
				WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);
				while (true)
				{
						OnUpdate();
						yield return wait;
				}
		}

		private void OnUpdate()
		{
				if (NetworkServer.active)
				{
						// The payload is built only when the client is created, so a changed
						// server name takes effect only after the server stops and starts again.
						if (m_client == null)
						{
								m_client = new UdpClient();

								using (var stream = new MemoryStream())
								using (var writer = new BinaryWriter(stream))
								{
										// Host data
										writer.Write(SteamGameServer.GetSteamID().m_SteamID);
										writer.Write(Application.version);
										writer.Write(m_serverName);
										m_playload = stream.ToArray();
								}
						}

						// Send our message
						m_client.Send(m_playload, m_playload.Length, m_target);
				}
				else
				{
						if (m_client != null)
						{
								m_client.Dispose();
								m_client = null;
						}
				}
		}
}
