/// <summary>How the Steam sockets transport listens: through Steam's peer-to-peer relay.</summary>
[System.Flags]
public enum SteamSocketsMode
{
    P2P = 2,
}
