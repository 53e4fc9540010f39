/*
 * Runs a Steam game server through one shared instance. Start registers the three connection
 * callbacks, initializes the server on the configured ports, logs on anonymously and leaves
 * ConnectingToSteam set. Update pumps Steam callbacks once logged on. Whichever connected,
 * disconnected or failure handler fires clears ConnectingToSteam, sets IsConnectedToSteam and
 * raises the matching event. WaitForConnection is a coroutine that polls that flag, and Stop logs
 * off, shuts the server down and releases the callbacks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using Steamworks;
using UnityEngine;

[Serializable]
public class GameServerHelper
{
		public static readonly GameServerHelper Instance = new GameServerHelper();

		public ushort Port = 27015;
		public ushort QueryPort = 27016;
		public EServerMode Mode = EServerMode.eServerModeAuthenticationAndSecure;

		private Callback<SteamServersConnected_t> m_gameServerConnected;
		private Callback<SteamServersDisconnected_t> m_gameServerDisconnected;
		private Callback<SteamServerConnectFailure_t> m_gameServerConnectFailed;

		public event Action Connected;
		public event Action Disconnected;
		public event Action ConnectionFailed;

		/// <summary>
		/// True once GameServer.Init has produced a non-default pipe handle; Stop and Update do
		/// nothing before that.
		/// </summary>
		public static bool IsInitialized => GameServer.GetHSteamPipe() != default(HSteamPipe);
		public bool ConnectingToSteam { get; private set; }
		public bool IsConnectedToSteam { get; private set; }

		public void Start()
		{
				UnityEngine.Debug.Log($"{DateTime.Now:hh:mm:ss.fff} GameServer start");
				ConnectingToSteam = true;
				RegisterCallbacks();
				GameServer.Init(0, Port, QueryPort, Mode, Application.version);
				SteamGameServer.LogOnAnonymous();
		}

		public void Stop()
		{
				if (IsInitialized)
				{
						ConnectingToSteam = false;
						IsConnectedToSteam = false;
						SteamGameServer.LogOff();
						GameServer.Shutdown();
						ReleaseCallbacks();
				}
		}

		public void Update()
		{
				if (IsInitialized && SteamGameServer.BLoggedOn())
				{
						GameServer.RunCallbacks();
				}
		}

		public IEnumerator WaitForConnection(Action onConnected)
		{
				// Yields one frame at a time until a connection handler or Stop clears
				// ConnectingToSteam; if neither happens the coroutine keeps waiting.
				while (ConnectingToSteam)
				{
						yield return null;
				}

				if (IsConnectedToSteam)
				{
						onConnected();
				}
				else
				{
						UnityEngine.Debug.LogError("Error connecting game server to Steam");
				}
		}

		private void RegisterCallbacks()
		{
				// Disposing first means a second Start does not leave the earlier callback handles
				// registered alongside the new ones.
				ReleaseCallbacks();
				m_gameServerConnected = Callback<SteamServersConnected_t>.CreateGameServer(OnGameServerConnectToSteam);
				m_gameServerDisconnected = Callback<SteamServersDisconnected_t>.CreateGameServer(OnGameServerDisconnectFromSteam);
				m_gameServerConnectFailed = Callback<SteamServerConnectFailure_t>.CreateGameServer(OnGameServerConnectToSteamFailed);
		}

		private void ReleaseCallbacks()
		{
				Utils.DisposeSafe(ref m_gameServerConnected);
				Utils.DisposeSafe(ref m_gameServerDisconnected);
				Utils.DisposeSafe(ref m_gameServerConnectFailed);
		}

		// Success
		private void OnGameServerConnectToSteam(SteamServersConnected_t param)
		{
				ConnectingToSteam = false;
				IsConnectedToSteam = true;
				UnityEngine.Debug.Log($"{DateTime.Now:hh:mm:ss.fff} GameServer connected to Steam");

				// Only the connected handle is dropped here, so a later reconnection no longer
				// reaches this method, while the disconnect and failure handlers stay registered.
				Utils.DisposeSafe(ref m_gameServerConnected);
				Connected?.Invoke();
		}

		private void OnGameServerDisconnectFromSteam(SteamServersDisconnected_t param)
		{
				ConnectingToSteam = false;
				IsConnectedToSteam = false;
				UnityEngine.Debug.Log($"{DateTime.Now:hh:mm:ss.fff} GameServer disconnected from Steam");

				Disconnected?.Invoke();
		}

		private void OnGameServerConnectToSteamFailed(SteamServerConnectFailure_t param)
		{
				ConnectingToSteam = false;
				IsConnectedToSteam = false;
				UnityEngine.Debug.LogError($"{DateTime.Now:hh:mm:ss.fff} GameServer connection to Steam failed");

				ConnectionFailed?.Invoke();
		}
}
