using UnityEngine.Networking;

/// <summary>Input of a player's command frame; later frames are sent as differences to the one before.</summary>
public interface INetworkPlayerInput<T> : INetworkSerializable where T : struct
{
    void SerializeDiff(T baseInput, NetworkWriter writer);
    void DeserializeDiff(T baseInput, NetworkReader reader);
}
