/// <summary>Finds the exposed prefab saved instances were made of.</summary>
public static class PrefabPersistence
{
    /// <summary>Null when no prefab has the saved asset id.</summary>
    public static ExposedPrefab GetPrefab(this DataInstantiatedPrefab data)
    {
        return GUID.TryParse(data.ObjectId, out var assetId) && RuntimeAssetDatabase.TryGetPrefab(assetId, out ExposedPrefab prefab) ? prefab : null;
    }
}
