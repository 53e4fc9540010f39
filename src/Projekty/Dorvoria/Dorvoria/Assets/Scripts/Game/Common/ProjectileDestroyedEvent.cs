/*
 * Network event with no payload: serializing writes nothing and deserializing reads nothing.
 */
using UnityEngine;
using UnityEngine.Networking;

public struct ProjectileDestroyedEvent : INetworkSerializable
{
    /// <inheritdoc />
    public void Serialize(NetworkWriter writer)
    {
    }

    /// <inheritdoc />
    public void Deserialize(NetworkReader reader)
    {
    }
}
