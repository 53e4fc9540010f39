using System;
using System.Runtime.InteropServices;

/// <summary>
/// Definitions made at runtime (decals from the workshop or local files): their asset id carries the loader which makes
/// them and the loader's ids of the asset; each is made once, then served again.
/// </summary>
public static class DynamicAssetDatabase
{
    public const uint DynamicPrefix = 0xCCCCFFFF;

    /// <summary>The 16 bytes of a dynamic asset id.</summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct AssetGuid
    {
        [FieldOffset(0)] public uint Prefix;
        [FieldOffset(4)] public ushort LoaderId;
        [FieldOffset(6)] public ushort LoaderSubId;
        [FieldOffset(8)] public ulong AssetId;
    }

    public static readonly Dictionary<ushort, Func<GUID, Definition>> Loaders = new Dictionary<ushort, Func<GUID, Definition>>();

    private static readonly Dictionary<GUID, Definition> m_loaded = new Dictionary<GUID, Definition>();

    public static unsafe GUID ToGuid(ref AssetGuid id)
    {
        fixed (AssetGuid* pointer = &id)
            return *(GUID*)pointer;
    }

    public static unsafe ref AssetGuid ToAssetGuid(ref GUID guid)
    {
        fixed (GUID* pointer = &guid)
            return ref *(AssetGuid*)pointer;
    }

    public static GUID CreateDynamicAssetId(ushort loaderId, ushort loaderSubId, ulong assetId)
    {
        var id = new AssetGuid { Prefix = DynamicPrefix, LoaderId = loaderId, LoaderSubId = loaderSubId, AssetId = assetId };
        return ToGuid(ref id);
    }

    /// <summary>The parts of the id when it is a dynamic asset id.</summary>
    public static bool TryGetAssetGuid(GUID guid, ref AssetGuid result)
    {
        ref var id = ref ToAssetGuid(ref guid);
        if (id.Prefix != DynamicPrefix)
            return false;
        result = id;
        return true;
    }

    /// <summary>The definition of a dynamic asset id, made by its loader the first time; null for another id or an unknown loader.</summary>
    public static Definition LoadDynamicDefinition(GUID guid)
    {
        if (m_loaded.TryGetValue(guid, out var definition) && definition != null)
            return definition;
        var id = default(AssetGuid);
        if (!TryGetAssetGuid(guid, ref id) || !Loaders.TryGetValue(id.LoaderId, out var loader))
            return null;
        definition = loader(guid);
        if (definition != null)
            m_loaded[guid] = definition;
        return definition;
    }
}
