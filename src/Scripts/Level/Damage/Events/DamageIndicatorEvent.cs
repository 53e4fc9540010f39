/*
 * Network-serializable damage notice holding the amount and the world hit direction. Deserialize
 * must read the fields in the same order Serialize writes them.
 */
using UnityEngine;
using UnityEngine.Networking;

public struct DamageIndicatorEvent : INetworkSerializable
{
    public float Damage;
    public Vector3 WorldDir;

    public void Serialize(NetworkWriter writer)
    {
        writer.WriteFloat(Damage);
        writer.WriteVector3(WorldDir);
    }

    public void Deserialize(NetworkReader reader)
    {
        Damage = reader.ReadSingle();
        WorldDir = reader.ReadVector3();
    }
}
