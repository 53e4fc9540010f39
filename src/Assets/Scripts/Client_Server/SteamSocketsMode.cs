/// <summary>How the Steam sockets transport listens: on an IP socket, through Steam's peer-to-peer relay, or both.</summary>
[System.Flags]
public enum SteamSocketsMode
{
    None = 0,
    IP = 1,
    P2P = 2,
}
