/*
 * Server-to-client RPC that triggers a WeaponEventReceiverBase on a weapon, addressed by the index
 * of that component on the weapon's game object. A single byte carries the index, so at most 256
 * receivers can be addressed.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

internal struct WeaponEventReceiverRpc : INetworkSerializable
{
    public byte Index;

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
    }

    public static void Call(Weapon weapon, byte componentIndex)
    {
        // Sent only while the server is active. This overload sends through the proxy without a
        // target connection.
        if (NetworkServer.active)
        {
            var data = new WeaponEventReceiverRpc() { Index = componentIndex };
            m_rpc.CallRpc(weapon, data);
        }
    }

    /// <summary>
    /// Same as the call above, but sent to a single connection.
    /// </summary>
    public static void Call(NetworkConnection target, Weapon weapon, byte componentIndex)
    {
        if (NetworkServer.active)
        {
            var data = new WeaponEventReceiverRpc() { Index = componentIndex };
            m_rpc.CallRpc(target, weapon, data);
        }
    }

    private static void OnRpc(Weapon weapon, WeaponEventReceiverRpc data)
    {
        // Runs only on clients that are neither the server nor the weapon's authority. An index
        // that resolves to no component is ignored.
        if (weapon != null && !weapon.isServer && !weapon.hasAuthority)
        {
            var behaviour = weapon.gameObject.GetComponentByIndex<WeaponEventReceiverBase>(data.Index);
            if (behaviour != null)
            {
                behaviour.HandleRpc();
            }
        }
    }

    void INetworkSerializable.Deserialize(NetworkReader reader)
    {
        // Reads exactly the one byte that Serialize writes, so the two must stay in step.
        Index = reader.ReadByte();
    }

    void INetworkSerializable.Serialize(NetworkWriter writer)
    {
        writer.WriteByte(Index);
    }

    private static RpcProxySite<Weapon, WeaponEventReceiverRpc> m_rpc = new RpcProxySite<Weapon, WeaponEventReceiverRpc>(OnRpc, 1, 0, true);
}
