/*
 * Network-spawns wagons. On the server, the spawner resolves its parent TrainWagonsSync and writes
 * that object's network id as spawn data. Each client handling message type 55 reads the id, finds
 * the local train object, adds a wagon to it and returns the wagon's game object as the spawned
 * instance.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WagonSync : NetworkSpawnerSimple
{
    private TrainWagonsSync m_owner;

    public override short NetMsgType => 55;

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Must match NetMsgType so this handler receives the spawn messages this spawner sends.
        Register(55, OnSpawn);
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        m_owner = GetComponentInParent<TrainWagonsSync>();
    }

    protected override bool PrepareSpawner()
    {
        m_owner = GetComponentInParent<TrainWagonsSync>();

        if (m_owner == null)
        {
            Debug.LogError($"Wagon spawner disabled, TrainWagonsSync not found in parent hierarchy {gameObject.name}", gameObject);
            return false;
        }

        return true;
    }

    private static GameObject OnSpawn(NetworkReader reader)
    {
        NetworkIdentity trains = ClientScene.FindLocalObject(reader.ReadNetworkId());
        TrainWagons localTrain = trains.GetComponent<TrainWagons>();
        Wagon added = localTrain.AddWagonInternal().Wagon;
        return added.gameObject;
    }

    protected override bool WriteSpawnData(NetworkWriter writer)
    {
        writer.WriteNetworkId(m_owner.netId);
        return true;
    }
}
