/// <summary>
/// String tags for the single-player, client-server, server-only and client-only modes, with
/// AllTags listing all four.
/// </summary>
public static class ModTypeTags {
    public const string SinglePlayer = "SinglePlayer";
    public const string ClientServer = "ClientServer";
    public const string ServerOnly = "Server";
    public const string ClientOnly = "Client";

    public static readonly ArrayReader<string> AllTags = new string[] { SinglePlayer, ClientServer, ServerOnly, ClientOnly };
}
