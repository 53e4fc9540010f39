using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Spawns its object on the clients with a message of its own type: the object's netId, then what
/// <see cref="WriteSpawnMessage"/> writes. The handler registered for the type makes the object on the client.
/// </summary>
public abstract class NetworkSpawner : NetworkBehaviour, INetworkSpawner
{
    public abstract short NetMsgType { get; }

    public static void Register(short msgType, Action<NetworkReader, NetworkInstanceId> onSpawn)
    {
        SpawnHandlers.Add(msgType, msg =>
        {
            var netId = msg.reader.ReadNetworkId();
            onSpawn(msg.reader, netId);
            // The client's object is removed by its spawner too.
            var identity = ClientScene.FindLocalObject(netId);
            if (identity != null && identity.TryGetComponent(out NetworkSpawner spawner))
                identity.spawner = spawner;
        });
    }

    /// <summary>Whether the object can be spawned this way (false disables its spawning on the clients).</summary>
    protected abstract bool PrepareSpawner();
    protected abstract bool WriteSpawnMessage(NetworkWriter writer);

    public override void OnStartServer()
    {
        base.OnStartServer();
        netIdentity.spawner = PrepareSpawner() ? this : null;
    }

    protected virtual void SendSpawnMessage(NetworkConnection connection)
    {
        var writer = new NetworkWriter();
        writer.StartMessage(NetMsgType);
        writer.WriteNetworkId(netId);
        if (!WriteSpawnMessage(writer))
            return;
        writer.FinishMessage();
        connection.SendBytes(writer.WrittenData);
    }

    protected virtual void OnDespawn() => Destroy(gameObject);

    void INetworkSpawner.OnServerSpawn(NetworkIdentity identity) { }
    void INetworkSpawner.SendSpawnMessage(NetworkIdentity identity, NetworkConnection conn) => SendSpawnMessage(conn);
    void INetworkSpawner.Despawn(NetworkIdentity identity) => OnDespawn();
}

/// <summary>A spawner whose handler only finds or makes the object: the object's state follows its spawn data.</summary>
public abstract class NetworkSpawnerSimple : NetworkSpawner
{
    public static void Register(short msgType, Func<NetworkReader, GameObject> onSpawn)
    {
        Register(msgType, (reader, netId) =>
        {
            var gameObject = onSpawn(reader);
            if (gameObject != null && gameObject.TryGetComponent(out NetworkIdentity identity))
                identity.ApplySpawnPayload(reader, netId);
        });
    }

    protected abstract bool WriteSpawnData(NetworkWriter writer);

    protected sealed override bool WriteSpawnMessage(NetworkWriter writer)
    {
        if (!WriteSpawnData(writer))
            return false;
        netIdentity.UNetSerializeAllVars(writer);
        return true;
    }
}
