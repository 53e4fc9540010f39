/*
 * Spawns the child network objects listed by a NetworkParts component as one unit, not through the
 * default per-object spawn. On the server, SpawnParts marks each part for manual spawning, points
 * its spawner at the shared instance, activates it and spawns it. When a connection starts
 * observing the owner, SendSpawnMessage packs the owner identity plus each part's id and full
 * state into one custom message. Only after that does it add the connection as a manual observer
 * of each part. HandleSpawnMessage is registered at load and reads that message on the client in
 * the same order, applying each part's payload.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkPartSpawner : INetworkSpawner
{
    /// <summary>
    /// Message id shared by the sender and the handler registered in Init, so both sides must use
    /// the same value.
    /// </summary>
    const short NetMsgType = 56;

    static readonly NetworkPartSpawner m_instance = new NetworkPartSpawner();
    
    private NetworkPartSpawner() { }
    
    [RuntimeInitializeOnLoadMethod]
    static void Init() => SpawnHandlers.Add(NetMsgType,
        (NetworkMessage msg) => HandleSpawnMessage(msg));

    public static void SpawnParts(NetworkParts parts)
    {
        for (int i = 0; i < parts.Parts.Count; i++)
        {
            var part = parts.Parts[i];
            // Manual spawning keeps the default spawn path from sending this part on its own; it
            // travels inside the owner's custom message instead.
            part.manualSpawning = true;
            part.spawner = m_instance;
            part.gameObject.SetActive(true);
            NetworkServer.Spawn(part);
        }
    }

    public void OnServerSpawn(NetworkIdentity identity)
    {
    }

    // Note: SendSpawnMessage is done manually, don't know why it caused double spawning.
    public void SendSpawnMessage(NetworkIdentity netIdentity, NetworkConnection conn) =>
        throw new InvalidOperationException("SendSpawnMessage should not be called, " +
                                            "spawn uses custom spawn message and AddManualObserver");

    /// <summary>
    /// Despawning only deactivates the part's GameObject, so a later spawn can reactivate the same
    /// object.
    /// </summary>
    public void Despawn(NetworkIdentity identity) => identity.gameObject.SetActive(false);

    public static void SendSpawnMessage(NetworkParts parts, NetworkConnection conn)
    {
        Span<byte> writerData = stackalloc byte[128];
        using var writer = new NetworkWriter(writerData);

        writer.StartMessage(NetMsgType);
        writer.WriteNetworkIdentity(parts.netIdentity);

        // Parts are written in array order and HandleSpawnMessage reads them in that order, so
        // sender and receiver need the same Parts list.
        foreach (var part in parts.Parts)
        {
            writer.WriteNetworkId(part.netId);
            part.UNetSerializeAllVars(writer);
        }
        writer.FinishMessage();
        conn.SendBytes(writer.WrittenData);

        // Observers are added only after the spawn bytes have been sent on this connection.
        foreach (var part in parts.Parts)
        {
            part.AddManualObserver(conn);
        }
    }

    public static void SendDespawnMessage(NetworkParts parts, NetworkConnection conn)
    {
        foreach (var part in parts.Parts)
        {
            part.RemoveObserver(conn);
        }
    }

    public static void HandleSpawnMessage(NetworkMessage msg)
    {
        var identity = msg.reader.ReadNetworkIdentity();
        // If the owner lacks NetworkParts, the rest of the payload is left unread and the message
        // is dropped.
        if (!identity.TryGetComponent(out NetworkParts parts))
        {
            if (LogFilter.logError)
            {
                Debug.LogError($"NetworkParts component not found " +
                    $"[netId:{identity.netId} object:{identity.gameObject.name}]");
            }
            return;
        }

        foreach (var part in parts.Parts)
        {
            NetworkInstanceId netId = msg.reader.ReadNetworkId();
            part.spawner = m_instance;
            part.gameObject.SetActive(true);
            part.ApplySpawnPayload(msg.reader, netId);
        }
    }
}
