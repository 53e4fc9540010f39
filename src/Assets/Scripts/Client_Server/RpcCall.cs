/*
 * Wraps handlers as RPCs sent from the server to clients. Behaviour RPCs write the behaviour's
 * identity and component index before the data, so the handler runs on the matching component.
 * Their broadcast form goes to the ready observers of the behaviour's object, and their targeted
 * form goes to one connection. Static RPCs write only the data and hand it to a handler that has
 * no behaviour. Forms with several arguments pack them into a tuple.
 */
using System;
using UnityEngine.Networking;

/// <summary>RPC of a network behaviour: the server calls it, the handler runs on the same component of the observing clients.</summary>
public class RpcCall<T> : NetworkCall<T, EmptyNetworkData, NetworkDefaultSerializer<EmptyNetworkData>> where T : NetworkBehaviour
{
    /// <summary>
    /// remoteOnly defaults to true here, so the host's own client is skipped because it shares the
    /// server's objects. Setting includeOwner to false leaves out the object's authority owner, or
    /// its client connection when there is no owner.
    /// </summary>
    public RpcCall(Action<T, EmptyNetworkData> handler, bool remoteOnly = true, int channel = 0, int cmdHash = 0, bool includeOwner = true)
        : base(false, handler, channel, remoteOnly, cmdHash)
    {
        IncludeOwner = includeOwner;
    }

    public void CallRpc(T behaviour) => CallRpc(behaviour, default(EmptyNetworkData));
    /// <summary>
    /// A null target sends nothing.
    /// </summary>
    public void CallRpc(T behaviour, NetworkConnection target) => CallRpc(target, behaviour, default);
}

public class RpcCall<T, TData> : NetworkCall<T, TData, NetworkDefaultSerializer<TData>> where T : NetworkBehaviour
{
    public RpcCall(Action<T, TData> handler, bool remoteOnly = true, int channel = 0, int cmdHash = 0, bool includeOwner = true)
        : base(false, handler, channel, remoteOnly, cmdHash)
    {
        IncludeOwner = includeOwner;
    }

    public new void CallRpc(T behaviour, TData data) => base.CallRpc(behaviour, data);
    /// <summary>
    /// Here the target comes after the behaviour, while the protected base form takes it first.
    /// </summary>
    public void CallRpc(T behaviour, NetworkConnection target, TData data) => CallRpc(target, behaviour, data);
}

public class RpcCall<T, T1, T2> : RpcCall<T, (T1, T2)> where T : NetworkBehaviour
{
    public RpcCall(Action<T, (T1, T2)> handler, bool remoteOnly = true, int channel = 0, int cmdHash = 0, bool includeOwner = true)
        : base(handler, remoteOnly, channel, cmdHash, includeOwner) { }

    public void CallRpc(T behaviour, T1 arg1, T2 arg2) => CallRpc(behaviour, (arg1, arg2));
    /// <summary>
    /// Goes through the targeted one-data form, so a null target again sends nothing.
    /// </summary>
    public void CallRpc(T behaviour, NetworkConnection target, T1 arg1, T2 arg2) => CallRpc(behaviour, target, (arg1, arg2));
}

public class RpcCall<T, T1, T2, T3> : RpcCall<T, (T1, T2, T3)> where T : NetworkBehaviour
{
    public RpcCall(Action<T, (T1, T2, T3)> handler, bool remoteOnly = true, int channel = 0, int cmdHash = 0, bool includeOwner = true)
        : base(handler, remoteOnly, channel, cmdHash, includeOwner) { }

    public void CallRpc(T behaviour, T1 arg1, T2 arg2, T3 arg3) => CallRpc(behaviour, (arg1, arg2, arg3));
}

public class RpcCall<T, T1, T2, T3, T4> : RpcCall<T, (T1, T2, T3, T4)> where T : NetworkBehaviour
{
    public RpcCall(Action<T, (T1, T2, T3, T4)> handler, bool remoteOnly = true, int channel = 0, int cmdHash = 0, bool includeOwner = true)
        : base(handler, remoteOnly, channel, cmdHash, includeOwner) { }

    public void CallRpc(T behaviour, T1 arg1, T2 arg2, T3 arg3, T4 arg4) => CallRpc(behaviour, (arg1, arg2, arg3, arg4));
}

/// <summary>RPC of no object: the handler runs on the observers of the context object, on every client, or on one.</summary>
public class StaticRpcCall<TData> : NetworkCallSite
{
    private readonly Action<TData> m_handler;

    /// <summary>
    /// remoteOnly defaults to false for static RPCs, so the host's own client runs the handler too.
    /// </summary>
    public StaticRpcCall(Action<TData> handler, bool remoteOnly = false, int channel = 0, int cmdHash = 0)
        : base(false, handler, channel, remoteOnly, cmdHash)
    {
        m_handler = handler;
    }

    /// <summary>
    /// With no context object, the RPC goes to every ready connection of the server.
    /// </summary>
    public void CallRpc(TData data, NetworkIdentity context = null) => SendRpc(Write(data), null, context);

    public void CallRpc(TData data, NetworkConnection target)
    {
        // A null context broadcasts to everyone, but a null target sends nothing.
        if (target != null)
            SendRpc(Write(data), target, null);
    }

    private NetworkWriter Write(in TData data)
    {
        // The message holds only the hash and the data, with no object or component, so the
        // receiver needs neither to exist.
        var writer = StartMessage();
        NetworkSerializer<TData>.Default.Serialize(data, writer);
        return writer;
    }

    protected override void Receive(NetworkReader reader, NetworkConnection sender)
    {
        NetworkSerializer<TData>.Default.Deserialize(out var data, reader);
        m_handler(data);
    }
}

public class StaticRpcCall<T1, T2> : StaticRpcCall<(T1, T2)>
{
    public StaticRpcCall(Action<(T1, T2)> handler, bool remoteOnly = false, int channel = 0, int cmdHash = 0)
        : base(handler, remoteOnly, channel, cmdHash) { }

    /// <summary>
    /// Example: CallRpc(a, b) with no context reaches every ready client, whose handler gets the
    /// tuple (a, b).
    /// </summary>
    public void CallRpc(T1 arg1, T2 arg2, NetworkIdentity context = null) => CallRpc((arg1, arg2), context);
}

public class StaticRpcCall<T1, T2, T3> : StaticRpcCall<(T1, T2, T3)>
{
    public StaticRpcCall(Action<(T1, T2, T3)> handler, bool remoteOnly = false, int channel = 0, int cmdHash = 0)
        : base(handler, remoteOnly, channel, cmdHash) { }

    public void CallRpc(T1 arg1, T2 arg2, T3 arg3, NetworkIdentity context = null) => CallRpc((arg1, arg2, arg3), context);
}
