using UnityEngine;
using UnityEngine.Networking;

public struct TargetKillEvent : INetworkSerializable
{
    public UiKillDefinition Effect;
    public float Distance;
        
    public void Serialize(NetworkWriter writer)
    {
        RuntimeAssetCache<NetworkResources>.Instance.UiKillDefinitions.Serialize(writer, Effect);
        writer.WriteHalf(Distance);
    }

    public void Deserialize(NetworkReader reader)
    {
        Effect = RuntimeAssetCache<NetworkResources>.Instance.UiKillDefinitions.Deserialize(reader);
        Distance = reader.ReadHalf();
    }
}
