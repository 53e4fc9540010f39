/*
 * Carries a mining event over the network through one static RPC and raises it on each receiver as
 * the static Mined event. MiningNotification subscribes at load and turns each event into a pickup
 * marker and inventory-full sounds. The static SendRpc builds the struct, and the instance SendRpc
 * uses Miner as the RPC context. When the call arrives, the m_rpc lambda invokes Mined, which
 * reaches OnMined.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public struct MiningEvent : INetworkSerializable
{
    public NetworkIdentity Miner;
    public ItemDefinition Item;
    public int Amount;
    public Vector3 Location;
    public MiningFlags Flags;

    public bool IsPlayer => (Flags & MiningFlags.Player) != 0;
    public bool IsFull => (Flags & MiningFlags.Full) != 0;

    public static event EventHandler<MiningEvent> Mined;

    public static void SendRpc(NetworkIdentity miner, ItemDefinition item, int amount, Vector3 location, MiningFlags flags)
    {
        new MiningEvent { Miner = miner, Item = item, Amount = amount, Location = location, Flags = flags }.SendRpc();
    }

    public void SendRpc()
    {
        SendRpc(Miner);
    }

    public void SendRpc(NetworkIdentity context)
    {
        m_rpc.CallRpc(this, context);
    }

    public void SendRpc(NetworkConnection target)
    {
        m_rpc.CallRpc(this, target);
    }

    public void Serialize(NetworkWriter writer)
    {
        // Deserialize reads the fields in this exact order, so the two methods must change
        // together.
        writer.WriteNetworkIdentity(Miner);
        writer.SerializeDefinition(Item);
        writer.WritePackedUInt32((uint)Amount);
        writer.WriteVector3(Location);
        // Only the low 8 bits of Flags survive the byte cast.
        writer.WriteByte((byte)Flags);
    }

    public void Deserialize(NetworkReader reader)
    {
        Miner = reader.ReadNetworkIdentity();
        Item = (ItemDefinition)reader.DeserializeDefinition();
        Amount = (int)reader.ReadPackedUInt32();
        Location = reader.ReadVector3();
        Flags = (MiningFlags)reader.ReadByte();
    }

    private static StaticRpcCall<MiningEvent> m_rpc = new StaticRpcCall<MiningEvent>((data) => Mined?.Invoke(data));
}

public static class MiningNotification
{
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        MiningEvent.Mined += OnMined;
    }

    private static void OnMined(MiningEvent args)
    {
        var inventoryCfg = GlobalConfig<InventoryConfig>.Value;

        // The marker shows only for player mining that produced a real item in a positive amount.
        if (args.IsPlayer && args.Item != null && args.Amount > 0 && !DevSettings.Instance.DisableMiningMarker)
            ItemIndicator.Spawn(inventoryCfg.ItemIndicator, args.Location, args.Item.Icon);

        if (args.IsFull)
        {
            // Non-player miners, such as drills, get the drill sound. The local player gets the 2D
            // sound. Other players' full inventories play a one-shot at the mining location.
            if (!args.IsPlayer)
            {
                inventoryCfg.DrillInventoryFull.PlayIfNotPlaying();
            }
            else if (args.Miner == Player.LocalIdentity)
            {
                inventoryCfg.InventoryFull.PlayIfNotPlaying();
            }
            else
            {
                AudioSource.PlayClipAtPoint(inventoryCfg.InventoryFull.Clip, args.Location, inventoryCfg.InventoryFull.ClipVolume);
            }
        }
    }
}
