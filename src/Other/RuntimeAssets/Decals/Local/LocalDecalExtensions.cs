/// <summary>
/// Loads each decal of a local pack through DynamicAssetDatabase under the local loader id. Results
/// that are not DecalResource are skipped, and the returned array is trimmed to the decals found.
/// </summary>
public static class LocalDecalExtensions
{
    public static DecalResource[] LoadAllDecals(this in LocalDecalPack pack)
    {
        var decals = new ArrayList<DecalResource>(pack.Decals.Count);
        foreach (var pair in pack.Decals)
        {
            if (DynamicAssetDatabase.LoadDynamicDefinition(
                    DynamicAssetDatabase.CreateDynamicAssetId(DynamicDecalLoader.LocalLoaderId, pair.Key, pack.Id)) is
                DecalResource decal)
            {
                decals.Add(decal);
            }
        }

        System.Array.Resize(ref decals.Data, decals.Count);

        return decals.Data;
    }
}
