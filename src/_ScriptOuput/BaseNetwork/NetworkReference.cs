/*
 * Holds a reference to a networked component that works on both server and client. On the server
 * it keeps the component itself. On a client it keeps only the network id and resolves the
 * component lazily from the client scene, caching it in m_value. Equality and serialization follow
 * the same split: the server compares components, the client compares ids.
 */
using System;
using UnityEngine;

using UnityEngine.Networking;

public struct NetworkReference<T> : IEquatable<NetworkReference<T>> where T : NetworkBehaviour
{
    /// <summary>
    /// On a server the id comes from the live component; on a client the stored id is returned even
    /// if it has not been resolved yet.
    /// </summary>
    public NetworkInstanceId NetId => NetworkServer.active ? (m_value != null ? m_value.netId : default) : m_clientNetId;
    public bool IsNull => NetworkServer.active ? m_value == null : m_clientNetId == default;
    public GameObject GameObject => Value.GetGameObject();

    public T Value
    {
        get => GetValue();
        // Replaces the whole struct, so on a client the new component's id is recorded.
        set => this = new NetworkReference<T>(value);
    }

    NetworkReference(T value)
    {
        m_value = value;
        // The id is stored only on clients, and a null value leaves it empty, which later resolves
        // to null.
        m_clientNetId = NetworkServer.active || value == null ? default : value.netId;
    }

    public NetworkReference(T value, NetworkInstanceId netId)
    {
        m_value = value;
        m_clientNetId = NetworkServer.active ? default : netId;
    }

    public bool TryGetValue(out T value)
    {
        // This is a struct method, so the resolved component is cached only in this copy of the
        // reference.
        if (NetworkServer.active || TryGetClientValue(m_clientNetId, ref m_value))
        {
            value = m_value;
            return true;
        }

        value = null;
        return false;
    }

    public T GetValueOrDefault() => TryGetValue(out var value) ? value : null;

    public bool Is(GameObject obj) => TryGetValue(out var x) && x.GetGameObject() == obj;

    T GetValue()
    {
        if (NetworkServer.active || TryGetClientValue(m_clientNetId, ref m_value))
        {
            return m_value;
        }

        Debug.LogError($"Client cannot find network reference with netId: {m_clientNetId}");
        return null;
    }

    public static bool TryGetClientValue(NetworkInstanceId netId, ref T value)
    {
        // An id of 0 means a null reference and counts as success with a null value.
        if (netId.Value == 0)
        {
            value = null;
            return true;
        }

        // The cached component still matches the id, so no scene lookup is needed.
        if (value != null && value.netId == netId)
        {
            return true;
        }

        if (!ClientScene.TryFindLocalObject(netId, out var identity) || identity == null)
        {
            value = null;
            return false;
        }

        // TryGetComponent sets the out value to null on failure, and false is returned so callers
        // treat the reference as unresolved.
        if (!identity.TryGetComponent(out value))
        {
            Debug.LogError($"Networked object found, but component {typeof(T).Name} cannot be found");
            return false;
        }

        return true;
    }

    public void Serialize(NetworkWriter writer) => writer.WriteNetworkId(NetId);
    public void Deserialize(NetworkReader reader)
    {
        // The server resolves the id to a component right away; the client stores the raw id and
        // resolves it later.
        if (NetworkServer.active)
        {
            m_value = NetworkSerializerExtensions.DeserializeComponentRef<T>(reader);
        }
        else
        {
            m_clientNetId = reader.ReadNetworkId();
        }
    }

    public override bool Equals(object obj) => obj is NetworkReference<T> other && Equals(other);
    public bool Equals(NetworkReference<T> other)
    {
        if (!NetworkServer.active)
        {
            return m_clientNetId == other.m_clientNetId;
        }

        return m_value == other.m_value;
    }

    public bool Equals(T component)
    {
        if (NetworkServer.active)
        {
            return m_value == component;
        }

        var otherNetId = component != null ? component.netId : default;
        return m_clientNetId == otherNetId;
    }

    public bool EqualsGameObject(GameObject obj) => TryGetValue(out var x) && x.GetGameObject() == obj;

    /// <summary>
    /// The hash uses NetId on both sides, so references that are equal by component on a server
    /// also hash alike.
    /// </summary>
    public override int GetHashCode() => NetId.GetHashCode();
    public override string ToString()
    {
        string serverValue = m_value != null ? m_value.ToString() : string.Empty;
        return $"NetId: {NetId}, {serverValue}";
    }

    public static bool operator ==(NetworkReference<T> left, NetworkReference<T> right) => left.Equals(right);
    public static bool operator !=(NetworkReference<T> left, NetworkReference<T> right) => !left.Equals(right);

    public static implicit operator NetworkReference<T>(T value) => new NetworkReference<T>(value);
    public static implicit operator T(NetworkReference<T> value) => value.Value;

    T m_value;
    NetworkInstanceId m_clientNetId;
}
