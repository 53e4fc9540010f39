/// <summary>Saved state of an instance of an exposed prefab; the object id is the prefab's asset id.</summary>
public class DataInstantiatedPrefab : DataGameObject
{
    public ExposedPrefab GetPrefab()
    {
        return GUID.TryParse(ObjectId, out var assetId) && RuntimeAssetDatabase.TryGetPrefab(assetId, out ExposedPrefab prefab) ? prefab : null;
    }
}
