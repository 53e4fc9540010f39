/*
 * Carries a fear notification from the server to clients. The server calls SendRpc, and every
 * receiver rebuilds a FearEvent from the network identities and raises it on the feared object's
 * GameObjectEvents. Objects without that component drop it.
 */
using UnityEngine;
using UnityEngine.Networking;

public struct FearEvent
{
    public bool WasAlreadyFeared;
    public GameObject Source;

    public FearEvent(GameObject source, bool wasAlreadyFeared)
    {
        this.WasAlreadyFeared = wasAlreadyFeared;
        this.Source = source;
    }
}

public static class FearEventRpc
{
    private static StaticRpcCall<NetworkIdentity, NetworkIdentity, bool> m_rpcFearEventReceived = new StaticRpcCall<NetworkIdentity, NetworkIdentity, bool>(data => { OnRpcFearEventReceived(data.Item1, data.Item2, data.Item3); });

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
    }

    public static void SendRpc(NetworkIdentity fearedObject, NetworkIdentity source, bool wasAlreadyFeared)
    {
        // Only an active server sends. Calls made elsewhere do nothing.
        if (NetworkServer.active)
            m_rpcFearEventReceived.CallRpc(fearedObject, source, wasAlreadyFeared);
    }

    public static void OnRpcFearEventReceived(NetworkIdentity fearedObject, NetworkIdentity source, bool wasAlreadyFeared)
    {
        if (fearedObject.TryGetComponent(out GameObjectEvents gameObjectEvents) == false)
            return;

        // A null source identity becomes a null Source rather than an error.
        var fearEvent = new FearEvent(source != null ? source.gameObject : null,  wasAlreadyFeared);
        gameObjectEvents.Raise( fearEvent );
    }
}
