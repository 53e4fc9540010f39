/*
 * Listens on a UDP port for LAN server announcements while this process is not running a server,
 * and keeps one entry per SteamId that expires after m_maxAge seconds of real time. A coroutine
 * started on enable polls every half second of real time. Each poll prunes stale entries, opens
 * the socket on first use, handles a finished receive, and starts new receives, draining any that
 * complete at once. The socket is disposed when a local server becomes active or the component is
 * disabled.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;

public class LanDiscoveryClient : MonoBehaviour
{
		public struct Info
		{
				public ulong SteamId;
				public string ServerName;
				public IPEndPoint Endpoint;
				public float Time;

				public override string ToString()
				{
						return $"{ServerName}, {Endpoint.Address}, {SteamId}";
				}
		}

		[SerializeField] private int m_udpPort = 27017;
		/// <summary>
		/// Seconds an entry lives without a fresh announcement; an entry stamped at 10.0 is removed
		/// by the first poll after 15.0.
		/// </summary>
		[SerializeField] private int m_maxAge = 5;

		private List<Info> m_results = new List<Info>(8);

		private UdpClient m_client;
		private Task<UdpReceiveResult> m_task;
		private byte[] m_playload;

		[Display(40)]
		public ListReader<Info> Results => m_results;

		private void OnEnable()
		{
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

		public void Clear()
		{
				m_results.Clear();
		}

		private IEnumerator UpdateDiscovery()
		{
				WaitForSecondsRealtime wait = new WaitForSecondsRealtime(0.5f);
				while (true)
				{
						yield return wait;
						OnUpdate();
				}
		}

		private void OnUpdate()
		{
				// Remove old
				m_results.RemoveAll(s => s.Time + m_maxAge < Time.realtimeSinceStartup);

				// No discovery socket is kept while a server is active here.
				if (!NetworkServer.active)
				{
						// Create client
						if (m_client == null)
						{
								m_client = new UdpClient(m_udpPort);
						}

						// At most one receive is outstanding; a pending one is left running and
						// checked on the next poll.
						if (m_task == null || m_task.IsCompleted)
						{
								if (m_task != null)
								{
										// Handle the result
										if (m_task.Status == TaskStatus.RanToCompletion)
												Receive(m_task.Result);
										m_task.Dispose();
										m_task = null;
								}

								// ReceiveAsync can complete immediately when datagrams are already
								// queued, so those are handled inline and the loop stops only once
								// a receive is left pending, emptying the backlog each poll.
								do
								{
										m_task = m_client.ReceiveAsync();
										if (m_task.IsCompleted)
										{
												Receive(m_task.Result);
												m_task.Dispose();
												m_task = null;
										}
								} while (m_task == null);
						}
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

		private void Receive(UdpReceiveResult result)
		{
				// Parse the message
				try
				{
						// Expected layout is a UInt64 SteamId, a length-prefixed version string
						// that is skipped, then the owner name used as ServerName; short or
						// malformed packets throw and are dropped by the empty catch.
						using (var reader = new BinaryReader(new MemoryStream(result.Buffer)))
						{
								ulong steamId = reader.ReadUInt64();
								reader.ReadString(); // version
								var ownerName = reader.ReadString();

								// Remove duplicates
								m_results.RemoveAll(s => s.SteamId == steamId);
								// Replacing the old entry refreshes Time, so a server that keeps
								// announcing never expires.
								m_results.Add(new Info
								{
										SteamId = steamId,
										Time = Time.realtimeSinceStartup,
										ServerName = ownerName,
										Endpoint = result.RemoteEndPoint
								});
						}
				}
				catch (System.Exception)
				{
				}
		}
}
