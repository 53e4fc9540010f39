/// <summary>
/// Holds a lobby id, game server id, scene name, password and its hash, mod list and mod-switch
/// flag; the constructor copies each argument into its field unchanged.
/// </summary>
public struct JoinGameData
{
		public ulong LobbyId;
		public ulong GameServerId;
		public string SceneName;
		public string PasswordHash;
		public string Password;
		public ArrayReader<ModNetworkInfo> Mods;
		public bool CanSwitchMods;

		public JoinGameData(ulong lobbyId, ulong gameServerId, string sceneName, string passwordHash, string password, ArrayReader<ModNetworkInfo> mods, bool canSwitchMods)
		{
				LobbyId = lobbyId;
				GameServerId = gameServerId;
				SceneName = sceneName;
				PasswordHash = passwordHash;
				Password = password;
				Mods = mods;
				CanSwitchMods = canSwitchMods;
		}
}
