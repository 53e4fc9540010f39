/*
 * Joins a lobby in two steps. JoinLobby stores the id, registers a lobby-data callback and
 * requests the data. When Steam answers for that lobby, the callback stops waiting and passes the
 * lobby's game server, scene name, password and mods to StartMultiplayer. After the scene loads, a
 * "+connect_lobby <id>" argument starts the same path. CreateJoinCommandLine builds that argument,
 * and adding "-mods_resolved" turns mod switching off.
 */
using System.Linq;
using Steamworks;
using UnityEngine;

/// <summary>Joins a Steam lobby chosen in the join list or given on the command line (+connect_lobby id).</summary>
public static class SteamLobbyJoin
{
	private const string ConnectLobbyArgument = "+connect_lobby";
	private const string ModsResolvedArgument = "-mods_resolved";

	private static Callback<LobbyDataUpdate_t> m_lobbyDataUpdate;
	private static CSteamID m_lobbyId;
	/// <summary>
	/// Passed on to JoinGameAskPassword; false when the game was started with -mods_resolved.
	/// </summary>
	private static bool m_canSwitchMods;

	/// <summary>True while waiting for the data of the lobby being joined</summary>
	public static bool JoiningLobby => m_lobbyDataUpdate != null;

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void Init()
	{
		var arguments = CommandLineArguments.Arguments;
		// The id must directly follow the flag and parse as a ulong; otherwise nothing is joined.
		if (arguments.TryGetIndexOf(ConnectLobbyArgument, out int index) && arguments.Length > index + 1 && ulong.TryParse(arguments[index + 1], out ulong lobbyId))
		{
			JoinLobby(new CSteamID(lobbyId), !arguments.Contains(ModsResolvedArgument));
		}
	}

	public static string CreateJoinCommandLine(ulong lobbyId, bool canSwitchMods)
	{
		return canSwitchMods ? $"{ConnectLobbyArgument} {lobbyId}" : $"{ConnectLobbyArgument} {lobbyId} {ModsResolvedArgument}";
	}

	public static void JoinLobby(CSteamID lobbyId, bool canSwitchMods)
	{
		m_lobbyId = lobbyId;
		m_canSwitchMods = canSwitchMods;
		// The ??= keeps a single callback when JoinLobby runs again while waiting; only the latest
		// lobby id is then awaited.
		m_lobbyDataUpdate ??= new Callback<LobbyDataUpdate_t>(OnLobbyDataUpdate);
		if (!SteamMatchmaking.RequestLobbyData(lobbyId))
		{
			Debug.LogError($"Cannot join lobby {lobbyId}: lobby data request failed");
			StopWaiting();
		}
	}

	private static void OnLobbyDataUpdate(LobbyDataUpdate_t param)
	{
		// Updates for other lobbies are ignored and the wait goes on.
		if (param.m_ulSteamIDLobby != m_lobbyId.m_SteamID)
			return;

		StopWaiting();
		if (param.m_bSuccess == 0 || !SteamMatchmaking.GetLobbyGameServer(m_lobbyId, out _, out _, out CSteamID gameServer))
		{
			Debug.LogError($"Cannot join lobby {m_lobbyId}: lobby not found or it has no game server");
			return;
		}

		StartMultiplayer.JoinLobbyId = m_lobbyId.m_SteamID;
		StartMultiplayer.JoinGameAskPassword(m_lobbyId.m_SteamID, gameServer.m_SteamID,
			SteamMatchmaking.GetLobbyData(m_lobbyId, "SceneName"),
			SteamMatchmaking.GetLobbyData(m_lobbyId, "Password"),
			ModNetworkInfo.Deserialize(SteamMatchmaking.GetLobbyData(m_lobbyId, "Mods")).ToArray(),
			m_canSwitchMods);
	}

	private static void StopWaiting()
	{
		m_lobbyDataUpdate?.Dispose();
		m_lobbyDataUpdate = null;
	}
}
