/*
 * Spawns a train and its wagons through one custom message type, which is registered when the
 * runtime loads. On server start, each wagon is marked for manual spawning and spawned. The spawn
 * message carries the train's prefab spawn data, a byte wagon count, and each wagon's network id
 * and sync vars. OnSpawn reads these back in the same order. After sending, the connection is
 * added as a manual observer of every wagon.
 */
using UnityEngine;
using UnityEngine.Networking;

public class TrainWagonsSync : NetworkSpawner
{
    private const short TrainSpawnMsgType = 54;

    [SerializeField, NotNull]
    private TrainWagons m_wagons = null;

    [SerializeField, NotNull]
    private ExposedPrefab m_exposedPrefab = null;

    public override short NetMsgType { get { return TrainSpawnMsgType; } }

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        NetworkSpawner.Register(TrainSpawnMsgType, OnSpawn);
    }

    protected override void Reset()
    {
        base.Reset();

        m_wagons = GetComponent<TrainWagons>();
        m_exposedPrefab = GetComponent<ExposedPrefab>();
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        foreach (var wagon in m_wagons.Wagons)
        {
            // Manual spawning is set before Spawn, so wagons reach clients through this message
            // rather than on their own.
            wagon.Identity.manualSpawning = true;
            NetworkServer.Spawn(wagon.Wagon.gameObject);
        }
    }

    protected override bool PrepareSpawner()
    {
        // The spawner is always reported as ready.
        return true;
    }

    private static void OnSpawn(NetworkReader reader, NetworkInstanceId netId)
    {
        var trainGo = reader.DeserializePrefabSpawn(netId, true);
        if (trainGo.TryGetComponentSafe<TrainWagons>(out var train))
        {
            int wagonCount = reader.ReadByte();
            // Wagon objects are created first so the per-wagon payloads that follow have targets
            // at the same indices.
            train.SetWagons(wagonCount);
            for (int i = 0; i < wagonCount; i++)
            {
                var wagonNetId = reader.ReadNetworkId();
                train.Wagons[i].Identity.ApplySpawnPayload(reader, wagonNetId);
            }
        }
    }

    protected override bool WriteSpawnMessage(NetworkWriter writer)
    {
        writer.SerializePrefabSpawn(netIdentity, m_exposedPrefab, true);
        // The wagon count is written as a single byte, matching the ReadByte in OnSpawn.
        writer.WriteByte((byte)m_wagons.Wagons.Count);
        foreach (var wagon in m_wagons.Wagons)
        {
            writer.WriteNetworkId(wagon.Identity.netId);
            wagon.Identity.UNetSerializeAllVars(writer);
        }

        return true;
    }

    protected override void SendSpawnMessage(NetworkConnection connection)
    {
        base.SendSpawnMessage(connection);

        foreach (var wagon in m_wagons.Wagons)
        {
            // This runs after the base send, so each wagon gains this connection as an observer
            // once the spawn message has been sent.
            wagon.Identity.AddManualObserver(connection);
        }
    }
}
