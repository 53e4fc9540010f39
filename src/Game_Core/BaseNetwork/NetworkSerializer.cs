/*
 * Converts game values to and from the UNet network stream, using NetworkWriter/NetworkReader
 * extension methods and serializer objects registered at startup. Progress is bit-packed into a
 * single 32-bit word. Component and NetworkChild references are sent as a network instance id,
 * plus a child slot index for children. On read, the id is resolved through NetworkServer when the
 * server is active, otherwise through ClientScene. Every read method must consume fields in
 * exactly the order its write method emits them, because the stream carries no field tags.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

public static class NetworkSerializerExtensions
{
    /// <summary>
    /// Packs the 2-bit kind first, then only the fields that kind needs. Any kind other than None,
    /// Binary or Continuous takes the last branch and is read back as discrete.
    /// </summary>
    public static void SerializeProgress(this NetworkWriter writer, Progress progress)
    {
        var buffer = new SmallBitFieldBuffer();
        buffer.Write((int)progress.Kind, 2);

        if (progress.Kind == Progress.KindEnum.None)
        {
            // nothing to write
        }
        else if (progress.Kind == Progress.KindEnum.Binary)
        {
            buffer.Write(progress.IsCompleted);
        }
        else if (progress.Kind == Progress.KindEnum.Continuous)
        {
            // The normalized value is quantized to 14 bits, so the receiver gets an approximation,
            // not the exact float.
            buffer.WriteUNorm(progress.NormalizedProgress, 14);
        }
        else
        {
            buffer.WriteUNorm(progress.NormalizedProgress, 14);
            // A discrete progress uses all 32 bits: 2 for the kind, 14 for the value and 16 for
            // the step count, so step counts must fit in 16 bits.
            buffer.Write(progress.TotalStepCount, 16);
        }
        
        // The bit field is reinterpreted as uint without an overflow check, so that a set top bit
        // survives the cast.
        writer.WriteUInt32(unchecked((uint)buffer.BitField.Bits));
    }

    public static Progress DeserializeProgress(this NetworkReader reader)
    {
        // The whole progress always arrives as one uint32, whatever its kind.
        var buffer = new SmallBitFieldBuffer(reader.ReadUInt32());
        var kind = (Progress.KindEnum)buffer.Read(2);

        if (kind == Progress.KindEnum.None)
        {
            return Progress.Null;
        }

        if (kind == Progress.KindEnum.Binary)
        {
            return Progress.Binary(buffer.Read());
        }

        if (kind == Progress.KindEnum.Continuous)
        {
            return Progress.Continuous(buffer.ReadUNorm(14));
        }

        // Everything not matched above is decoded as discrete, matching the writer's final else
        // branch.
        var valueNorm = buffer.ReadUNorm(14);
        var totalSteps = buffer.Read(16);
        // The step value is rebuilt from the quantized fraction, so it comes out slightly off an
        // integer. For example, 10 steps and a decoded fraction of 0.29996 give 2.9996, which is
        // within tolerance of 3 and snaps to it. A true fractional step value stays as it is.
        var value = totalSteps * valueNorm;
        var intValue = Mathf.Round(value);
        if (Math.Abs(intValue - value) < 9E-4f)
        {
            value = intValue;
        }
        return Progress.Discrete(value, totalSteps);
    }

    /// <summary>
    /// Casts whatever the untyped reader returns, so a null result stays null.
    /// </summary>
    public static T DeserializeNetworkChild<T>(this NetworkReader reader) where T : NetworkChild
        => (T)NetworkSerializers.DeserializeNetworkChild(reader);

    /// <summary>
    /// A null component is written as a null identity, which the reader below sees as an empty id.
    /// </summary>
    public static void SerializeComponentRef(this NetworkWriter writer, NetworkBehaviour component)
        => writer.WriteNetworkIdentity(component != null ? component.netIdentity : null);

    /// <summary>
    /// Returns null for an empty id, for an object not present locally, or for an object lacking a
    /// T component. The warning and error logs are gated by UNet's LogFilter levels.
    /// </summary>
    public static T DeserializeComponentRef<T>(this NetworkReader reader) where T : MonoBehaviour
    {
        NetworkInstanceId netId = reader.ReadNetworkId();
        if (netId.IsEmpty)
        {
            return null;
        }

        // The server and the clients keep separate object tables, so the lookup has to match the
        // side this code runs on.
        var identity = NetworkServer.active ? NetworkServer.FindLocalObject(netId) : ClientScene.FindLocalObject(netId);
        if (identity == null)
        {
            if (LogFilter.logWarn)
            {
                Debug.LogWarning($"ReadNetworkIdentity, object not found, {nameof(netId)}:" + netId);
            }
            return null;
        }

        if (!identity.TryGetComponent(out T result))
        {
            if (LogFilter.logError)
            {
                Debug.LogError($"Component {typeof(T).Name} not found on object" +
                            $" {nameof(netId)}: {netId}, object: {identity.gameObject.name}", identity.gameObject);
            }
            return null;
        }
        return result;
    }
}

[NetworkSerializerContainer]
public static class NetworkSerializers
{
    /// <summary>
    /// Runs automatically at runtime load, so these serializers are registered before gameplay code
    /// serializes any of these types.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    static void Init()
    {
        NetworkSerializer.RegisterDynamic(new NetworkChildSerializer<NetworkChild>());
        NetworkSerializer.Register(new GridPlacementSerializer());
        NetworkSerializer.Register(new ItemVariantSerializer());
    }

    public static void SerializeDefinition(NetworkWriter writer, Definition definition) =>
        NetworkReaderWriterExtensions.SerializeDefinition(writer, definition);

    public static Definition DeserializeDefinition(NetworkReader reader) =>
        NetworkReaderWriterExtensions.DeserializeDefinition(reader);

    public static void SerializePropertyItem(NetworkWriter writer, PropertyItem item) =>
        NetworkReaderWriterExtensions.SerializePropertyItem(writer, item);

    public static PropertyItem DeserializePropertyItem(NetworkReader reader) =>
        NetworkReaderWriterExtensions.DeserializePropertyItem(reader);

    public static void SerializeGUID(NetworkWriter writer, GUID guid) =>
        writer.WriteGuid(guid);

    public static GUID DeserializeGUID(NetworkReader reader) =>
        reader.ReadGuid();

    public static void SerializeVerticalPlacement(NetworkWriter writer, VerticalPlacement placement) =>
        placement.Serialize(writer);

    public static VerticalPlacement DeserializeVerticalPlacement(NetworkReader reader) =>
        VerticalPlacement.Deserialize(reader);
    
    /// <summary>
    /// Also acts as a factory: CreateDerived builds a serializer with the same wire format for any
    /// NetworkChild subtype.
    /// </summary>
    public class NetworkChildSerializer<T> : NetworkSerializer<T>, INetworkSerializerFactory<NetworkChild>
        where T : NetworkChild
    {
        public override void Serialize(in T value, NetworkWriter writer)
            => SerializeNetworkChild(writer, value);

        public override void Deserialize(out T value, NetworkReader reader)
            => value = reader.DeserializeNetworkChild<T>();

        public NetworkSerializer<TDerived> CreateDerived<TDerived>() where TDerived : NetworkChild
            => new NetworkChildSerializer<TDerived>();
    }

    /// <summary>
    /// A child is identified by its parent's network identity and its slot index within that
    /// parent.
    /// </summary>
    public static void SerializeNetworkChild(this NetworkWriter writer, NetworkChild child)
    {
        if (child != null)
        {
            writer.WriteNetworkIdentity(child.NetworkParent.netIdentity);
            writer.WritePackedUInt32((uint)child.ChildIndex);
        }
        else
        {
            // A null child writes only the default (empty) id and no index. The reader stops after
            // the id when it is empty, so the two sides stay aligned.
            writer.WriteNetworkId(default);
        }
    }

    public static NetworkChild DeserializeNetworkChild(this NetworkReader reader)
    {
        NetworkInstanceId netId = reader.ReadNetworkId();
        if (netId.IsEmpty)
        {
            return null;
        }
        // The index is read before the parent lookup, so the stream is fully consumed even when
        // the lookup fails.
        var childIndex = (int)reader.ReadPackedUInt32();

        var parent = NetworkServer.active ? NetworkServer.FindLocalObject(netId) : ClientScene.FindLocalObject(netId);
        if (parent == null)
        {
            Debug.LogError($"NetworkParent not found, net id: {netId}");
            return null;
        }

        // Fails if the parent object has no NetworkParent component or nothing occupies that slot.
        // Both cases fall through to the error log and return null.
        if (parent.TryGetComponent(out NetworkParent networkParent) && networkParent.TryGet(childIndex, out var child))
        {
            return child;
        }

        Debug.LogError($"NetworkChild not found in NetworkParent: {parent.name}, slot index: {childIndex}", parent.gameObject);
        return null;
    }
    
    public class GridPlacementSerializer : NetworkSerializer<GridPlacement>
    {
        public override void Serialize(in GridPlacement value, NetworkWriter writer)
            => SerializeGridPlacement(writer, value);

        public override void Deserialize(out GridPlacement value, NetworkReader reader)
            => value = reader.DeserializeGridPlacement();
    }

    /// <summary>
    /// The whole placement travels as one 16-bit value, so its compressed form must fit in a
    /// ushort.
    /// </summary>
    public static void SerializeGridPlacement(this NetworkWriter writer, GridPlacement placement) 
        => writer.WriteUInt16(GridPlacement.Compress(placement));

    public static GridPlacement DeserializeGridPlacement(this NetworkReader reader) 
        => GridPlacement.Decompress(reader.ReadUInt16());

    public class ItemVariantSerializer : NetworkSerializer<ItemVariant>
    {
        public override void Serialize(in ItemVariant value, NetworkWriter writer)
            => SerializeItemVariant(writer, value);

        public override void Deserialize(out ItemVariant value, NetworkReader reader)
            => value = reader.DeserializeItemVariant();
    }

    public static void SerializeItemVariant(this NetworkWriter writer, ItemVariant variant)
    {
        // The definition goes first and the packed variant index second. DeserializeItemVariant
        // reads them in that same order.
        NetworkReaderWriterExtensions.SerializeDefinition(writer, variant.Item);
        writer.WritePackedUInt32((uint)variant.VariantIndex);
    }
    
    public static ItemVariant DeserializeItemVariant(this NetworkReader reader)
    {
        return new ItemVariant()
        {
            Item = (ItemDefinition)NetworkReaderWriterExtensions.DeserializeDefinition(reader),
            VariantIndex = (int)reader.ReadPackedUInt32()
        };
    }
}
