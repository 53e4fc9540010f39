using UnityEngine;
using UnityEngine.Networking;

public static partial class NetworkReaderWriterExtensions
{
    /// <summary>An exposed prefab goes over the network as its asset id (zero for none).</summary>
    public static void SerializePrefabRef(this NetworkWriter writer, ExposedPrefab prefab) =>
        writer.WriteGuid(prefab != null ? prefab.AssetId : GUID.Empty);

    public static ExposedPrefab DeserializePrefabRef(this NetworkReader reader)
    {
        var assetId = reader.ReadGuid();
        if (assetId.IsZero)
            return null;
        RuntimeAssetDatabase.TryGetPrefab(assetId, out ExposedPrefab prefab);
        return prefab;
    }

    /// <summary>Spawn data of an instance of an exposed prefab: the prefab, the instance's place and, with its state, what
    /// every network behaviour of it writes in full.</summary>
    public static void SerializePrefabSpawn(this NetworkWriter writer, NetworkIdentity identity, ExposedPrefab prefab, bool withState)
    {
        writer.SerializePrefabRef(prefab);
        writer.WriteVector3(identity.transform.position);
        writer.WriteQuaternion(identity.transform.rotation);
        if (withState)
            identity.UNetSerializeAllVars(writer);
    }

    /// <summary>Makes the client's instance of the spawned prefab (null when the prefab is unknown here).</summary>
    public static GameObject DeserializePrefabSpawn(this NetworkReader reader, NetworkInstanceId netId, bool withState)
    {
        var prefab = reader.DeserializePrefabRef();
        var position = reader.ReadVector3();
        var rotation = reader.ReadQuaternion();
        if (prefab == null)
            return null;
        var instance = Object.Instantiate(prefab.gameObject, position, rotation);
        if (withState && instance.TryGetComponent(out NetworkIdentity identity))
            identity.ApplySpawnPayload(reader, netId);
        return instance;
    }
}
