using UnityEngine.Networking;

public static partial class NetworkReaderWriterExtensions
{
    /// <summary>A definition goes over the network as its asset id (zero for none).</summary>
    public static void SerializeDefinition(this NetworkWriter writer, Definition definition) =>
        writer.WriteGuid(definition != null ? definition.AssetId : GUID.Empty);

    public static Definition DeserializeDefinition(this NetworkReader reader)
    {
        var assetId = reader.ReadGuid();
        if (assetId.IsZero)
            return null;
        RuntimeAssetDatabase.TryGetDefinition<Definition>(assetId, out var definition);
        return definition;
    }
}
