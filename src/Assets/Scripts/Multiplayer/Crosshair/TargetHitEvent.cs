using UnityEngine;
using UnityEngine.Networking;

public struct TargetHitEvent : INetworkSerializable
{
    public TargetHitFlags Flags;
    public UiHitDefinition HitEffect;

    public void Serialize(NetworkWriter writer)
    {
        writer.WriteByte((byte)Flags);
        RuntimeAssetCache<NetworkResources>.Instance.UiHitDefinitions.Serialize(writer, HitEffect);
    }

    public void Deserialize(NetworkReader reader)
    {
        Flags = (TargetHitFlags) reader.ReadByte();
        HitEffect = RuntimeAssetCache<NetworkResources>.Instance.UiHitDefinitions.Deserialize(reader);
    }
}
