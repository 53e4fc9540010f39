using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>A message of its own type that runs where it is received.</summary>
public interface INetworkCall : INetworkSerializable
{
    void OnReceive(NetworkConnection sender);
}

/// <summary>Messages that clients send to the server (see <see cref="INetworkCall"/>).</summary>
public static class CommandMessage
{
    public static void Register<T>(short msgType) where T : struct, INetworkCall
    {
        NetworkMessageType<T>.Value = msgType;
        ServerMessageHandlers.Add(msgType, NetworkMessageType<T>.Receive);
    }

    public static void Send<T>(ref T message, int channel) where T : struct, INetworkCall
    {
        var connection = ClientScene.readyConnection;
        if (connection == null)
        {
            if (LogFilter.logError) Debug.LogError($"{typeof(T).Name} sent without a connection to the server");
            return;
        }
        using var writer = message.SerializeMessage(NetworkMessageType<T>.Value, default);
        connection.SendBytes(writer.WrittenData, channel);
    }
}

/// <summary>Messages that the server sends to one client or to the clients that observe an object.</summary>
public static class RpcMessage
{
    public static void Register<T>(short msgType) where T : struct, INetworkCall
    {
        NetworkMessageType<T>.Value = msgType;
        ClientMessageHandlers.Add(msgType, NetworkMessageType<T>.Receive);
    }

    public static void Send<T>(ref T message, NetworkConnection target, int channel) where T : struct, INetworkCall
    {
        using var writer = message.SerializeMessage(NetworkMessageType<T>.Value, default);
        target.SendBytes(writer.WrittenData, channel);
    }

    /// <summary>Sends to the remote observers: the host's own client shares the server's objects and has run it already.</summary>
    public static void Send<T>(ref T message, NetworkIdentity identity, int channel) where T : struct, INetworkCall
    {
        using var writer = message.SerializeMessage(NetworkMessageType<T>.Value, default);
        foreach (var connection in identity.observers)
        {
            if (connection.isReady && !connection.isLocal)
                connection.SendBytes(writer.WrittenData, channel);
        }
    }
}

/// <summary>A message class with one instance that is filled, sent, and filled again where it is received.</summary>
public abstract class RpcMessage<T> : INetworkSerializable where T : RpcMessage<T>, new()
{
    public static readonly T Instance = new T();

    public abstract short MsgType { get; }

    public static void Register(short msgType) => ClientMessageHandlers.Add(msgType, msg =>
    {
        Instance.Deserialize(msg.reader);
        using (CommandContext.Enter(msg.conn))
            Instance.OnReceive();
    });

    protected NetworkWriter PrepareWriter()
    {
        var writer = new NetworkWriter();
        writer.StartMessage(MsgType);
        Serialize(writer);
        writer.FinishMessage();
        return writer;
    }

    public abstract void OnReceive();
    public abstract void Serialize(NetworkWriter writer);
    public abstract void Deserialize(NetworkReader reader);
}

public static class NetworkMessageExtensions
{
    /// <summary>The whole message of the given type, ready to send.</summary>
    public static NetworkWriter SerializeMessage<T>(this T message, short msgType, Span<byte> buffer) where T : INetworkSerializable
    {
        var writer = new NetworkWriter(buffer);
        writer.StartMessage(msgType);
        message.Serialize(writer);
        writer.FinishMessage();
        return writer;
    }
}

internal static class NetworkMessageType<T> where T : struct, INetworkCall
{
    public static short Value;

    public static void Receive(NetworkMessage msg)
    {
        T message = default;
        message.Deserialize(msg.reader);
        using (CommandContext.Enter(msg.conn))
            message.OnReceive(msg.conn);
    }
}
