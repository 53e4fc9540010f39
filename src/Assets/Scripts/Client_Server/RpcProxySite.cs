/*
 * Wraps the base NetworkCall for struct payloads serialized by StructSerializer, and exposes its
 * two CallRpc sends unchanged: one to all observers and one to a single connection.
 */
using System;
using UnityEngine.Networking;

public class RpcProxySite<TBehaviour, TData>
    : NetworkCall<TBehaviour, TData, StructSerializer<TData>>
    where TBehaviour : NetworkBehaviour
    where TData : struct, INetworkSerializable
{
    /// <summary>
    /// The base constructor takes remoteOnly before cmdHash, so the argument order here differs
    /// from this constructor's.
    /// </summary>
    public RpcProxySite(Action<TBehaviour, TData> handler, int channelId = 0, int cmdHash = 0, bool remoteOnly = false)
        : base(false, handler, channelId, remoteOnly, cmdHash)
    {}

    public void CallRpc(TBehaviour proxy, TData data)
    {
        base.CallRpc(proxy, data);
    }

    public void CallRpc(NetworkConnection target, TBehaviour proxy, TData data)
    {
        base.CallRpc(target, proxy, data);
    }
}
