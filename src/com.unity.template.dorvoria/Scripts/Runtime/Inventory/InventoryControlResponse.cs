/*
 * Server-to-client reply telling the dropping client which crate was spawned for its items. The
 * identity travels through the static LastDropInventorySpawned. SendDropInventorySpawnedRpc sets
 * it and sends an empty instance, and Serialize writes it. On the client, Deserialize overwrites
 * it before OnReceive raises OnDropInventorySpawned.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public struct InventoryControlResponse : INetworkCall, INetworkSerializable
{
    public static event Action<NetworkIdentity> OnDropInventorySpawned;

    public static NetworkIdentity LastDropInventorySpawned { get; private set; }

    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        RpcMessage.Register<InventoryControlResponse>(69);
    }

    public static void SendDropInventorySpawnedRpc(NetworkIdentity dropInventory, NetworkConnection droppedBy)
    {
        LastDropInventorySpawned = dropInventory;
        InventoryControlResponse response = default;
        RpcMessage.Send(ref response, droppedBy, 0);
    }

    public void Serialize(NetworkWriter writer)
    {
        writer.WriteNetworkIdentity(LastDropInventorySpawned);
    }

    public void Deserialize(NetworkReader reader)
    {
        LastDropInventorySpawned = reader.ReadNetworkIdentity();
    }

    public void OnReceive(NetworkConnection sender)
    {
        OnDropInventorySpawned?.Invoke(LastDropInventorySpawned);
    }
}
