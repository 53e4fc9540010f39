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
        Send(message, Player.LocalIdentity.TryGetComponentSafe(out Player player) ? player.Name : "?", null);
    }

    public static void SystemMessage(string message, string author)
    {
        if (NetworkServer.active)
        {
            Chat.Add(author, message);
            Send(message, author, null);
        }
    }

    private static void OnChat(NetworkMessage netMsg)
    {
        string from;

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
