/*
 * Manages one Steam matchmaking lobby for the hosted game through static state. Create starts an
 * asynchronous lobby request and marks the lobby active immediately. OnLobbyCreated later
 * publishes metadata such as version, owner, scene, game settings, ping location and mods, and
 * attaches the local Steam ID as the game server. Destroy may run before that callback arrives; it
 * only clears the active flag, and the callback then leaves the new lobby. UpdateGameSettings and
 * UpdatePlayerCount push later changes, with lobby type and member limit derived from
 * MultiplayerSettings.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Lobby
{
		/// <summary>
		/// Created on the first Create and reused afterwards; its callback is OnLobbyCreated.
		/// </summary>
		private static CallResult<LobbyCreated_t> m_lobbyCreated;
		/// <summary>
		/// Means a lobby is wanted, not that one exists; m_lobbyId is valid only after a successful
		/// callback.
		/// </summary>
		private static bool m_isActive;
		private static CSteamID m_lobbyId;

		public static bool IsActive => m_isActive;
		public static bool IsCreatingLobby => m_lobbyCreated != null && m_lobbyCreated.IsActive();
		public static CSteamID LobbyId => m_lobbyId;

		public static void Create()
		{
				if (!m_isActive)
				{
						if (m_lobbyCreated == null)
						{
								m_lobbyCreated = CallResult<LobbyCreated_t>.Create(OnLobbyCreated);
						}

						// If an earlier request is still pending, for example after Destroy then
						// Create before the callback, no second lobby is requested and the pending
						// result is used because m_isActive is true again.
						if (!m_lobbyCreated.IsActive())
						{
								m_lobbyCreated.Set(SteamMatchmaking.CreateLobby(GetLobbyType(), GetMemberLimit()));
						}

						m_isActive = true;
				}
		}

		public static void Destroy()
		{
				if (m_isActive)
				{
						m_isActive = false; // Create lobby may wait to complete

						// While creation is still pending the id is default, so nothing is left
						// here and OnLobbyCreated leaves the lobby instead.
						if (m_lobbyId.IsValid())
						{
								SteamMatchmaking.LeaveLobby(m_lobbyId);
								SteamRichPresence.ClearLobby();
								UnityEngine.Debug.LogFormat("Lobby left, ID: {0}", m_lobbyId.m_SteamID);
								m_lobbyId = default(CSteamID);
						}
				}
		}

		private static void OnLobbyCreated(LobbyCreated_t param, bool bIOFailure)
		{
				// Clearing the flag on failure lets a later Create try again.
				if (bIOFailure || param.m_eResult != EResult.k_EResultOK)
				{
						UnityEngine.Debug.LogErrorFormat("Error creating lobby: {0}, IO fail: {1}", param.m_eResult, bIOFailure);
						m_isActive = false;
						return;
				}

				if (!m_isActive) // Destroyed before the creating finished
				{
						// Leave asap
						SteamMatchmaking.LeaveLobby(new CSteamID(param.m_ulSteamIDLobby));
						UnityEngine.Debug.LogFormat("Lobby left, ID: {0}", param.m_ulSteamIDLobby);
						return;
				}

				CSteamID serverSteamId = SteamUser.GetSteamID();

				UnityEngine.Debug.LogFormat("Lobby created, ID: {0}, Version: {1}, GameServer SteamID: {2}",
						param.m_ulSteamIDLobby, Application.version, serverSteamId);

				SteamNetworkPingLocation_t pingLocation = default;
				SteamNetworkingLayer.Utils.GetLocalPingLocation(ref pingLocation); // Empty if this fails
				var pingLocationString = SteamNetworkingLayer.Utils.ConvertPingLocationToString(ref pingLocation);
				var modList = ModNetworkInfo.SerializeActiveMods();

				// The serialized mod list is capped at 8192 characters; exceeding it throws before
				// m_lobbyId is assigned, so no lobby data is written.
				if (modList.Length > 8192)
						throw new System.InvalidOperationException("Too many mods selected, mod list: " + modList);

				// Setting the lobby data
				m_lobbyId = new CSteamID(param.m_ulSteamIDLobby);
				SteamMatchmaking.SetLobbyData(m_lobbyId, "Version", Application.version);
				SteamMatchmaking.SetLobbyData(m_lobbyId, "OwnerName", SteamFriends.GetPersonaName());
				SteamMatchmaking.SetLobbyData(m_lobbyId, "SceneName", SceneManager.GetSceneAt(0).name);
				SteamMatchmaking.SetLobbyData(m_lobbyId, "Profile", Settings.Current.Game.OriginalProfile.ToString());
				SteamMatchmaking.SetLobbyData(m_lobbyId, "Tutorial", Settings.Current.Game.Tutorial ? "1" : "0");
				SteamMatchmaking.SetLobbyData(m_lobbyId, "EruptionFreq", Settings.Current.Game.EruptionFrequency.ToString());

				SteamMatchmaking.SetLobbyData(m_lobbyId, "PingLocation", pingLocationString);
				SteamMatchmaking.SetLobbyData(m_lobbyId, "BasePing", SteamNetworkingLayer.Utils.EstimatePingTimeFromLocalHost(ref pingLocation).ToString());

				SteamMatchmaking.SetLobbyData(m_lobbyId, "Mods", modList);

				// UpdateGameSettings reads m_lobbyId, so it must run after the assignment above.
				UpdateGameSettings();

				// Zero IP and port with the host's Steam ID, so members reach the server by Steam
				// ID rather than by address.
				SteamMatchmaking.SetLobbyGameServer(m_lobbyId, 0, 0, serverSteamId);
		}

		public static void UpdatePlayerCount(int playerCount)
		{
				// Before creation completes the id is invalid, so counts sent early are dropped.
				if (m_isActive && m_lobbyId.IsValid())
				{
						SteamMatchmaking.SetLobbyData(m_lobbyId, "PlayerCount", playerCount.ToString());
				}
		}

		public static void UpdateGameSettings()
		{
				var name = MultiplayerSettings.Current.ServerName;
				if (string.IsNullOrEmpty(name))
				{
						name = SteamFriends.GetPersonaName() + "'s game";
				}

				// An empty value means no password; otherwise only the hash is published.
				var passwordHash = string.Empty;
				if (!string.IsNullOrEmpty(MultiplayerSettings.Current.Password))
				{
						passwordHash = NetworkUtils.CreateHash(MultiplayerSettings.Current.Password);
				}

				// Type and member limit are reapplied so visibility or MaxPlayers changes reach
				// the live lobby.
				SteamMatchmaking.SetLobbyType(m_lobbyId, GetLobbyType());
				SteamMatchmaking.SetLobbyMemberLimit(m_lobbyId, GetMemberLimit());

				SteamMatchmaking.SetLobbyData(m_lobbyId, "Name", name);
				SteamMatchmaking.SetLobbyData(m_lobbyId, "Password", passwordHash);
				SteamMatchmaking.SetLobbyData(m_lobbyId, "PvP", MultiplayerSettings.Current.PvP ? "1" : "0");

				SteamRichPresence.SetLobby(m_lobbyId.m_SteamID);

				UnityEngine.Debug.Log($"Lobby settings updated, server name: {name}, visibility: {MultiplayerSettings.Current.Visibility}, max players: {MultiplayerSettings.Current.MaxPlayers}");
		}

		/// <summary>
		/// The lobby must have at least one spot if it's active
		/// </summary>
		public static int GetMemberLimit()
		{
				// A MaxPlayers of 0 still gives a limit of 1, paired with the private type from
				// GetLobbyType.
				return System.Math.Max(1, MultiplayerSettings.Current.MaxPlayers);
		}

		/// <summary>
		/// If we can't have any spot we must be invisible from lobby listing
		/// </summary>
		public static ELobbyType GetLobbyType()
		{
				// Zero or negative MaxPlayers overrides Visibility; MaxPlayers 0 with Public
				// visibility gives a private lobby.
				if (MultiplayerSettings.Current.MaxPlayers <= 0)
						return ELobbyType.k_ELobbyTypePrivate;
				return GetLobbyType(MultiplayerSettings.Current.Visibility);
		}

		public static ELobbyType GetLobbyType(GameServerVisibility visibility)
		{
				switch (visibility)
				{
						case GameServerVisibility.Public: return ELobbyType.k_ELobbyTypePublic;
						case GameServerVisibility.Friends: return ELobbyType.k_ELobbyTypeFriendsOnly;
						case GameServerVisibility.InviteOnly: return ELobbyType.k_ELobbyTypePrivate;
						// Unrecognised visibility values fall back to public.
						default: return ELobbyType.k_ELobbyTypePublic;
				}
		}
}
