using UnityEngine.Networking;

/// <summary>Network serializer of a struct that writes and reads itself (<see cref="INetworkSerializable"/>).</summary>
public class StructSerializer<T> : NetworkSerializer<T> where T : struct, INetworkSerializable
{
    public override void Serialize(in T value, NetworkWriter writer) => value.Serialize(writer);

    public override void Deserialize(out T value, NetworkReader reader)
    {
        value = default;
        value.Deserialize(reader);
    }
}

/// <summary>The struct serializer under the name the network event forwarders give it.</summary>
public class SerializableStructSerializer<T> : StructSerializer<T> where T : struct, INetworkSerializable { }
