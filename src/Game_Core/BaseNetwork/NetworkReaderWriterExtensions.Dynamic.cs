using UnityEngine.Networking;

public static partial class NetworkReaderWriterExtensions
{
    /// <summary>A definition that may be loaded at runtime (a workshop decal...): its asset id says where it comes from.</summary>
    public static void SerializeDynamicDefinition(this NetworkWriter writer, Definition definition) => writer.SerializeDefinition(definition);

    public static Definition DeserializeDynamicDefinition(this NetworkReader reader)
    {
        var assetId = reader.ReadGuid();
        if (assetId.IsZero)
            return null;
        return RuntimeAssetDatabase.TryGetDefinition<Definition>(assetId, out var definition) ? definition : DynamicAssetDatabase.LoadDynamicDefinition(assetId);
    }
}
