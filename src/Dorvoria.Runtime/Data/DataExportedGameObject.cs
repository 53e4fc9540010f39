using Newtonsoft.Json;

/// <summary>Game object data exported together with its dependencies</summary>
public class DataExportedGameObject : DataGameObject
{
    /// <summary>Dependencies of the exported object</summary>
    [JsonProperty("$dependencies", Order = -2000, NullValueHandling = NullValueHandling.Ignore)]
    public string Dependencies;

    /// <summary>Create exported object from game object data</summary>
    public static DataExportedGameObject FromGameObject(DataGameObject obj)
    {
        return new DataExportedGameObject
        {
            Components = obj.Components,
            ObjectId = obj.ObjectId,
            IsEnabled = obj.IsEnabled,
            ReferenceId = obj.ReferenceId,
        };
    }
}
