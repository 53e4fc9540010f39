/*
 * Describes one listed lobby's game server; ToString gives the server name, version and Steam id.
 */
using System;

[Serializable]
public struct SteamLobbyItem
{
    public ulong GameServerSteamID;

    public string Version;

    public string SceneName;
    public string ServerName;
    public string OwnerName;

    public override string ToString()
    {
        return $"{ServerName}, {Version}, {GameServerSteamID}";
    }
}
