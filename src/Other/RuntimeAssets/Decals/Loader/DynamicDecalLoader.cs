/*
 * Registers two DynamicAssetDatabase loaders, one for workshop decals and one for local decal
 * packs, and builds the GUIDs that the workshop loader resolves. Each loader unpacks an item or
 * pack id and a decal id from the GUID. It returns a DecalResource at once, holding a clone of the
 * config's loading placeholder. That resource, with the config's error texture, is handed to
 * DecalDownloader or LocalDecals. All dynamic decals share one category, created lazily.
 */
using UnityEngine;

public class DynamicDecalLoader
{
    public const ushort WorkshopLoaderId = 1;
    public const ushort LocalLoaderId = 2;

    private static DecalCategory m_dynamicDecalsCategory;

    static DynamicDecalLoader()
    {
        DynamicAssetDatabase.Loaders.Add(WorkshopLoaderId, LoadFromWorkshop);
        DynamicAssetDatabase.Loaders.Add(LocalLoaderId, LoadLocal);
    }

    /// <summary>
    /// Calling this empty method forces the static constructor to run, so both loaders are
    /// registered before the first scene loads.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
    }

    public static GUID CreateAssetId(ulong workshopItemId, ushort decalId)
    {
        GUID guid = default;
        var id = new DynamicAssetDatabase.AssetGuid();
        id.Prefix = 0xCCCCFFFF;
        id.LoaderId = WorkshopLoaderId;
        id.LoaderSubId = decalId;
        id.AssetId = workshopItemId;
        guid = DynamicAssetDatabase.ToGuid(ref id);
        return guid;
    }

    private static DecalResource PreparePlaceholder(GUID guid, out ulong itemId, out ushort decalId,
        out Texture2D errorDecal)
    {
        // Reads the GUID in place as an AssetGuid, the reverse of CreateAssetId, so AssetId and
        // LoaderSubId come back as they were written. For local loads AssetId carries the pack id.
        ref var decalGuid = ref DynamicAssetDatabase.ToAssetGuid(ref guid);
        itemId = decalGuid.AssetId;
        decalId = decalGuid.LoaderSubId;

        var config = GetConfig();
        errorDecal = config.ErrorDecal;

        // Created once and reused, so every dynamic decal points at the same category object.
        if (m_dynamicDecalsCategory == null)
        {
            m_dynamicDecalsCategory = ScriptableObject.CreateInstance<DecalCategory>();
            m_dynamicDecalsCategory.name = "Dynamic decals";
            m_dynamicDecalsCategory.NameLocalization = new LocalizedString(".", "Dynamic decals", "Category defined in code");
            m_dynamicDecalsCategory.DescriptionLocalization =
                new LocalizedString(".", "Category for decals loaded from workshop or local files", "Category defined in code");
        }

        var decalResource = Definition.Create<DecalResource>(guid);

        // Cloned so each decal holds its own copy rather than the config's instance.
        decalResource.Resource = config.LoadingPlaceholder.Clone();
        decalResource.Category = m_dynamicDecalsCategory;
        return decalResource;
    }

    private static Definition LoadFromWorkshop(GUID guid)
    {
        var resource = PreparePlaceholder(guid, out var itemId, out var decalId, out var errorDecal);
        DecalDownloader.Download(itemId, decalId, resource, errorDecal);
        return resource;
    }

    private static Definition LoadLocal(GUID guid)
    {
        var resource = PreparePlaceholder(guid, out var packId, out var decalId, out var errorDecal);

        LocalDecals.Load(packId, decalId, resource, errorDecal);
        return resource;
    }

    private static DecalConfig GetConfig()
    {
        var config = GlobalConfig<DecalConfig>.ValueWithEditorFallback;

        // With no config available, a default one is created and stored so later calls reuse it.
        if (config == null)
        {
            config = ScriptableObject.CreateInstance<DecalConfig>();
            GlobalConfig<DecalConfig>.Value = config;
        }

        return config;
    }
}
