/*
 * Syncs the health levels of several HealthMultiPart entries over the network and relays per-part
 * death RPCs. Awake gives each part its array index, and that index is used both for the dirty
 * bits and as the partIndex in death RPCs. The initial state writes every level in array order. A
 * delta writes the dirty mask first and then only the levels whose bits are set. OnDeserialize has
 * to read in exactly the same order.
 */
using UnityEngine;
using UnityEngine.Networking;

public class HealthMultiSync : NetworkBehaviour
{
    private static readonly RpcCall<HealthMultiSync, int, NetworkIdentity, DamageType> m_rpcDeath = new RpcCall<HealthMultiSync, int, NetworkIdentity, DamageType>((comp, data) => { comp.OnRpcDeath(data.Item1, data.Item2, data.Item3); });

    [SerializeField, ValidateChildComponents]
    private HealthMultiPart[] m_parts;

    public ArrayReader<HealthMultiPart> Parts => m_parts;

    private void Awake()
    {
        for (int i = 0; i < m_parts.Length; i++)
        {
            var part = m_parts[i];
            if (part != null)
                part.SetOwner(this, i);
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        if (initialState)
        {
            for (int i = 0; i < m_parts.Length; i++)
            {
                var part = m_parts[i];
                // Null slots still write 0 so that the reader stays aligned slot by slot.
                writer.WriteUNorm16(part != null ? part.Health.Level : 0);
            }
        }
        else
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
            for (int i = 0; i < m_parts.Length; i++)
            {
                // Bit i marks part i. For example, if parts 0 and 2 are dirty the mask is 0b101,
                // and two levels follow in index order.
                uint mask = 1u << i;
                if ((syncVarDirtyBits & mask) != 0)
                {
                    var part = m_parts[i];
                    writer.WriteUNorm16(part != null ? part.Health.Level : 0);
                }
            }
        }

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            for (int i = 0; i < m_parts.Length; i++)
            {
                // The value is read even for a null slot, which keeps the stream in step with
                // OnSerialize.
                float level = reader.ReadUNorm16();
                var part = m_parts[i];
                if (part != null)
                    part.Health.WriteHealthLevel(level);
            }
        }
        else
        {
            // The mask uses the same layout the writer produced, and it decides how many levels
            // follow.
            uint changedBits = reader.ReadPackedUInt32();

            for (int i = 0; i < m_parts.Length; i++)
            {
                uint mask = 1u << i;
                if ((changedBits & mask) != 0)
                {
                    float level = reader.ReadUNorm16();
                    var part = m_parts[i];
                    if (part != null)
                        part.Health.WriteHealthLevel(level);
                }
            }
        }
    }

    public void SendRpcDeath(int partIndex, DeathEvent eventArgs)
    {
        m_rpcDeath.CallRpc(this, partIndex, eventArgs.Killer.TryGetComponentSafe<NetworkIdentity>(), eventArgs.DamageType);
    }

    private void OnRpcDeath(int partIndex, NetworkIdentity killer, DamageType damageType)
    {
        // At is given null as its fallback, and a null part makes the RPC a no-op.
        var part = m_parts.At(partIndex, (HealthMultiPart) null);
        if (part != null)
            part.OnRpcDeath(killer, damageType);
    }
}
