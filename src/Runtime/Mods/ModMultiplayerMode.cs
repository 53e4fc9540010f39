/// <summary>
/// Where a mod runs in a multiplayer game; a manifest without a mode is ClientServer, like a mod without a mode tag
/// </summary>
public enum ModMultiplayerMode
{
	/// <summary>Not known (local mod without workshop tags)</summary>
	Invalid = -1,
	/// <summary>Needed on the server and on every client</summary>
	ClientServer = 0,
	/// <summary>Runs on the server only, clients don't need it</summary>
	ServerOnly = 1,
	/// <summary>Runs on the local client only, the server doesn't need it</summary>
	ClientOnly = 2,
	/// <summary>Single player only</summary>
	SinglePlayer = 3,
	Both = ClientServer,
}
