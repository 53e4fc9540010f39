/*
 * Relays chat text over the network using one message id, registered for both the client and
 * server handlers. A client sends only the text. The server takes the author from the sending
 * connection's player, adds the entry to the local Chat history, and forwards author and text to
 * every other remote connection. Local connections are always skipped when the server forwards.
 */
using UnityEngine.Networking;

public static partial class ChatSync
{
    const short MsgChat = 82;

    [UnityEngine.RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        ClientMessageHandlers.Add(MsgChat, OnChat);
        ServerMessageHandlers.Add(MsgChat, OnChat);
    }

    public static void Send(string message)
    {
        // Falls back to "?" when the local player component cannot be found. On a pure client this
        // author is never written, because only the server writes it.
        Send(message, Player.LocalIdentity.TryGetComponentSafe(out Player player) ? player.Name : "?", null);
    }

    public static void SystemMessage(string message, string author = "")
    {
        // Only a running server posts system messages. On a client the call does nothing.
        if (NetworkServer.active)
        {
            Chat.Add(author, message);
            Send(message, author, null);
        }
    }

    // Client to server: the message (the server knows the author); server to its remote clients but one: author and message.
    private static void Send(string message, string author, NetworkConnection except)
    {
        var writer = new NetworkWriter();
        writer.StartMessage(MsgChat);
        if (NetworkServer.active)
            writer.WriteString(author);
        writer.WriteString(message);
        writer.FinishMessage();

        if (!NetworkServer.active)
        {
            ClientScene.readyConnection?.SendWriter(writer, Channels.DefaultReliable);
            return;
        }

        foreach (var conn in NetworkServer.connections)
        {
            if (conn != null && conn != except && !conn.isLocal)
                conn.SendWriter(writer, Channels.DefaultReliable);
        }
    }

    private static void OnChat(NetworkMessage netMsg)
    {
        string from;

        // On the server the author is never read from the message. It comes from the player bound
        // to the sending connection, or "?" if there is none.
        if (NetworkServer.active)
            from = netMsg.conn.TryGetPlayerIdentity(out NetworkIdentity identity) && identity.TryGetComponent(out Player player) ? player.Name : "?";
        else
            from = netMsg.reader.ReadString();

        string message = netMsg.reader.ReadString();
        Chat.Add(from, message);

        if (NetworkServer.active)
            Send(message, from, netMsg.conn);
    }
}
