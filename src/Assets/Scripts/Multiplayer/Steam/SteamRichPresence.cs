/*
 * Writes the local player's rich presence keys: a status text, plus a lobby id with a join command
 * line that allows mod switching. ClearLobby clears both lobby keys, and TryGetServer reads a
 * friend's lobby key back.
 */
using Steamworks;

/// <summary>The local player's rich presence on Steam: the status friends see and the lobby they can join.</summary>
public static class SteamRichPresence
{
	private const string StatusKey = "steam_display";
	private const string ConnectKey = "connect";
	private const string LobbyKey = "lobby";

	public static void SetStatus(string status)
	{
		SteamFriends.SetRichPresence(StatusKey, status);
	}

	public static void SetLobby(ulong lobbyId)
	{
		SteamFriends.SetRichPresence(LobbyKey, lobbyId.ToString());
		SteamFriends.SetRichPresence(ConnectKey, SteamLobbyJoin.CreateJoinCommandLine(lobbyId, true));
	}

	public static void ClearLobby()
	{
		SteamFriends.SetRichPresence(LobbyKey, null);
		SteamFriends.SetRichPresence(ConnectKey, null);
	}

	public static bool TryGetServer(CSteamID friendId, out ulong lobbyId)
	{
		// A missing key, an unparsable value or an id of 0 gives false.
		return ulong.TryParse(SteamFriends.GetFriendRichPresence(friendId, LobbyKey), out lobbyId) && lobbyId != 0;
	}
}
