using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    /// <summary>The connection whose command or RPC is being run, and its player; null outside of one.</summary>
    public static class CommandContext
    {
        public static NetworkConnection Sender { get; private set; }

        public static GameObject Player => Sender != null && Sender.TryGetPlayer(out GameObject player) ? player : null;

        internal static Scope Enter(NetworkConnection sender)
        {
            var scope = new Scope(Sender);
            Sender = sender;
            return scope;
        }

        internal readonly struct Scope : IDisposable
        {
            private readonly NetworkConnection m_previous;

            public Scope(NetworkConnection previous) => m_previous = previous;

            public void Dispose() => Sender = m_previous;
        }
    }
}

/// <summary>A command (client to server) or an RPC (server to clients), found on the other side by its hash.</summary>
public abstract class NetworkCallSite
{
    private static readonly Dictionary<int, NetworkCallSite> m_sites = new Dictionary<int, NetworkCallSite>();
    private static bool m_allSitesMade;

    private readonly bool m_isCommand;
    private readonly int m_channel;
    private readonly bool m_remoteOnly;

    /// <summary>Whether a command runs only when the object's <see cref="NetworkBehaviour.ValidateCommand"/> accepts it.</summary>
    protected bool RequiresAuthority = true;
    /// <summary>Whether an RPC sent to the observers goes to the owner of the object too.</summary>
    protected bool IncludeOwner = true;

    public int CmdHash { get; }

    protected bool IsCommand => m_isCommand;

    static NetworkCallSite()
    {
        ServerMessageHandlers.Add(MsgType.Command, msg => Receive(msg, true));
        ClientMessageHandlers.Add(MsgType.Rpc, msg => Receive(msg, false));
    }

    // The handlers stand before the first message comes, whether or not a call site was made.
    [RuntimeInitializeOnLoadMethod]
    private static void Init() { }

    protected NetworkCallSite(bool isCommand, Delegate handler, int channelId, bool remoteOnly, int cmdHash)
    {
        m_isCommand = isCommand;
        m_channel = channelId;
        m_remoteOnly = remoteOnly;
        CmdHash = cmdHash != 0 ? cmdHash : GetHash(handler.Method);
        m_sites[CmdHash] = this;
    }

    // The same in every process of the build: made of the handler's type and method names.
    private static int GetHash(MethodInfo method)
    {
        uint hash = 2166136261;
        foreach (char c in method.DeclaringType?.FullName + "." + method.Name)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }

    private static void Receive(NetworkMessage msg, bool isCommand)
    {
        int hash = msg.reader.ReadInt32();
        if (!m_sites.ContainsKey(hash) && !m_allSitesMade)
            MakeAllSites();
        if (!m_sites.TryGetValue(hash, out var site) || site.m_isCommand != isCommand)
        {
            Debug.LogError($"Unknown network {(isCommand ? "command" : "RPC")} {hash} from {msg.conn}");
            return;
        }
        using (CommandContext.Enter(msg.conn))
        {
            try { site.Receive(msg.reader, msg.conn); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    // Call sites stand in static fields, made when their class is first used: a message may come before that.
    private static void MakeAllSites()
    {
        m_allSitesMade = true;
        Type[] types;
        try { types = typeof(NetworkCallSite).Assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        foreach (var type in types.Where(t => !t.ContainsGenericParameters))
        {
            if (type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(f => typeof(NetworkCallSite).IsAssignableFrom(f.FieldType)))
            {
                try { RuntimeHelpers.RunClassConstructor(type.TypeHandle); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    protected abstract void Receive(NetworkReader reader, NetworkConnection sender);

    protected NetworkWriter StartMessage()
    {
        var writer = new NetworkWriter();
        writer.StartMessage(m_isCommand ? MsgType.Command : MsgType.Rpc);
        writer.WriteInt32(CmdHash);
        return writer;
    }

    /// <summary>Sends a command to the server; a server without a client of its own runs it at once, from nobody.</summary>
    protected void SendCommand(NetworkWriter writer)
    {
        writer.FinishMessage();
        var connection = ClientScene.readyConnection;
        if (connection != null)
        {
            connection.SendBytes(writer.WrittenData, m_channel);
        }
        else if (NetworkServer.active)
        {
            using (CommandContext.Enter(null))
                Receive(new NetworkReader(writer.ToArray()) { Position = 8 }, null);
        }
        else if (LogFilter.logError)
        {
            Debug.LogError($"Command {CmdHash} called without a connection to the server");
        }
    }

    /// <summary>Sends an RPC to the target, or to the ready observers of the context object, or to every ready client.</summary>
    protected void SendRpc(NetworkWriter writer, NetworkConnection target, NetworkIdentity context)
    {
        writer.FinishMessage();
        if (!NetworkServer.active)
        {
            if (LogFilter.logError) Debug.LogError($"RPC {CmdHash} called without an active server");
            return;
        }
        if (target != null)
        {
            Send(writer, target);
            return;
        }
        var connections = context != null ? context.observers : NetworkServer.connections;
        var owner = context != null ? context.clientAuthorityOwner ?? context.connectionToClient : null;
        for (int i = 0; i < connections.Count; i++)
        {
            var connection = connections[i];
            if (connection != null && connection.isReady && (IncludeOwner || connection != owner))
                Send(writer, connection);
        }
    }

    private void Send(NetworkWriter writer, NetworkConnection connection)
    {
        // Remote only: the server has done it already, the host's own client shares its objects.
        if (!(m_remoteOnly && connection.isLocal))
            connection.SendBytes(writer.WrittenData, m_channel);
    }
}

/// <summary>A command or an RPC of a network behaviour: runs the handler on the same component on the other side.</summary>
public abstract class NetworkCall<TBehaviour, TData, TSerializer> : NetworkCallSite
    where TBehaviour : NetworkBehaviour
    where TSerializer : NetworkSerializer<TData>, new()
{
    private readonly Action<TBehaviour, TData> m_handler;
    private readonly TSerializer m_serializer = new TSerializer();

    protected NetworkCall(bool isCommand, Action<TBehaviour, TData> handler, int channelId = 0, bool remoteOnly = false, int cmdHash = 0)
        : base(isCommand, handler, channelId, remoteOnly, cmdHash)
    {
        m_handler = handler;
    }

    protected void CallCommand(TBehaviour behaviour, TData data) => SendCommand(Write(behaviour, data));

    protected void CallRpc(TBehaviour behaviour, TData data) => SendRpc(Write(behaviour, data), null, behaviour.netIdentity);

    protected void CallRpc(NetworkConnection target, TBehaviour behaviour, TData data)
    {
        if (target != null)
            SendRpc(Write(behaviour, data), target, null);
    }

    private NetworkWriter Write(TBehaviour behaviour, in TData data)
    {
        var writer = StartMessage();
        writer.WriteNetworkIdentity(behaviour.netIdentity);
        writer.WriteByte((byte)Array.IndexOf(behaviour.GetComponents<NetworkBehaviour>(), behaviour));
        m_serializer.Serialize(data, writer);
        return writer;
    }

    protected override void Receive(NetworkReader reader, NetworkConnection sender)
    {
        var identity = reader.ReadNetworkIdentity();
        int index = reader.ReadByte();
        var behaviours = identity != null ? identity.GetComponents<NetworkBehaviour>() : Array.Empty<NetworkBehaviour>();
        if (index >= behaviours.Length || !(behaviours[index] is TBehaviour behaviour))
        {
            if (LogFilter.logWarn) Debug.LogWarning($"Network call {CmdHash}: {typeof(TBehaviour).Name} not found on {(identity != null ? identity.name : "a missing object")}");
            return;
        }
        m_serializer.Deserialize(out var data, reader);
        if (IsCommand && sender != null && RequiresAuthority && !behaviour.ValidateCommand(sender, CmdHash))
        {
            if (LogFilter.logWarn) Debug.LogWarning($"Command {CmdHash} on {behaviour.name} refused for {sender}", behaviour);
            return;
        }
        m_handler(behaviour, data);
    }
}

/// <summary>The serializer that <see cref="NetworkSerializer{T}.Default"/> finds for the type.</summary>
public sealed class NetworkDefaultSerializer<T> : NetworkSerializer<T>
{
    public override void Serialize(in T value, NetworkWriter writer) => Default.Serialize(value, writer);
    public override void Deserialize(out T value, NetworkReader reader) => Default.Deserialize(out value, reader);
}

/// <summary>The arguments of a call with several of them, one after the other.</summary>
public sealed class NetworkTupleSerializer<T1, T2> : NetworkSerializer<(T1, T2)>
{
    public override void Serialize(in (T1, T2) value, NetworkWriter writer)
    {
        NetworkSerializer<T1>.Default.Serialize(value.Item1, writer);
        NetworkSerializer<T2>.Default.Serialize(value.Item2, writer);
    }

    public override void Deserialize(out (T1, T2) value, NetworkReader reader)
    {
        NetworkSerializer<T1>.Default.Deserialize(out value.Item1, reader);
        NetworkSerializer<T2>.Default.Deserialize(out value.Item2, reader);
    }
}

public sealed class NetworkTupleSerializer<T1, T2, T3> : NetworkSerializer<(T1, T2, T3)>
{
    public override void Serialize(in (T1, T2, T3) value, NetworkWriter writer)
    {
        NetworkSerializer<(T1, T2)>.Default.Serialize((value.Item1, value.Item2), writer);
        NetworkSerializer<T3>.Default.Serialize(value.Item3, writer);
    }

    public override void Deserialize(out (T1, T2, T3) value, NetworkReader reader)
    {
        NetworkSerializer<(T1, T2)>.Default.Deserialize(out var first, reader);
        NetworkSerializer<T3>.Default.Deserialize(out var last, reader);
        value = (first.Item1, first.Item2, last);
    }
}

public sealed class NetworkTupleSerializer<T1, T2, T3, T4> : NetworkSerializer<(T1, T2, T3, T4)>
{
    public override void Serialize(in (T1, T2, T3, T4) value, NetworkWriter writer)
    {
        NetworkSerializer<(T1, T2, T3)>.Default.Serialize((value.Item1, value.Item2, value.Item3), writer);
        NetworkSerializer<T4>.Default.Serialize(value.Item4, writer);
    }

    public override void Deserialize(out (T1, T2, T3, T4) value, NetworkReader reader)
    {
        NetworkSerializer<(T1, T2, T3)>.Default.Deserialize(out var first, reader);
        NetworkSerializer<T4>.Default.Deserialize(out var last, reader);
        value = (first.Item1, first.Item2, first.Item3, last);
    }
}
