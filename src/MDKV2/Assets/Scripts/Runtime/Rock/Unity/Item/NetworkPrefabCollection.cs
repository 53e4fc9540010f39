/*
 * Gives each prefab of type T found on the item definitions a NetworkAssetId and translates both
 * ways: from prefab or instance to id through Lookup, and from id back to prefab by index into
 * Prefabs. Lookup is keyed by item plus variant key, and the class supplies the equality and
 * hashing for those keys. Ids follow the order of sortedItems and of each item's prefabs, so they
 * stay the same only while that order does.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkPrefabCollection<T> : IComparer<T>, IEqualityComparer<NetworkPrefabCollection<T>.Key>
    where T : ItemObject
{
    public readonly ArrayReader<T> Prefabs;
    public readonly DictionaryReader<Key, NetworkAssetId> Lookup;

    public NetworkPrefabCollection(ArrayReader<ItemDefinition> sortedItems)
    {
        var builder = new List<T>(sortedItems.Count * 2);

        foreach (var item in sortedItems)
        {
            foreach (var prefab in item.GetPrefabs<T>())
            {
                builder.Add(prefab);
            }
        }

        var lookup = new Dictionary<Key, NetworkAssetId>(builder.Count, this);

        for (uint i = 0; i < builder.Count; ++i)
        {
            var prefab = builder[(int)i];
            Key key;
            key.Item = prefab.Item;
            key.VariantKey = prefab.VariantKey;
            try
            {
                // Ids are one-based, so the first prefab gets 1 and 0 is never assigned. On a
                // duplicate key Add throws; the first prefab keeps its id, and the log names both
                // objects by reading that id back minus one.
                lookup.Add(key, new NetworkAssetId(i + 1));
            }
            catch (System.ArgumentException)
            {
                Debug.LogError($"Error adding prefab into {nameof(NetworkPrefabCollection<T>)}, duplicate {nameof(ItemObject.Item)}-{nameof(ItemObject.VariantKey)}: '{key}', objects: {prefab.gameObject.name}, {builder[(int)lookup[key].Value - 1].name}", key.Item);
            }
        }

        Prefabs = builder.ToArray();
        Lookup = lookup;
    }

    public bool TryGet(T instanceOrPrefab, out NetworkAssetId assetIndex)
    {
        // Null input or a prefab without an Item gives false and a default id.
        if (instanceOrPrefab != null && instanceOrPrefab.Item != null)
        {
            Key key;
            key.Item = instanceOrPrefab.Item;
            key.VariantKey = instanceOrPrefab.VariantKey;

            return Lookup.TryGetValue(key, out assetIndex);
        }
        else
        {
            assetIndex = default;
            return false;
        }
    }
    public bool TryGet(NetworkAssetId assetId, out T prefab)
    {
        // Undoes the one-based numbering: id 1 reads Prefabs[0].
        var index = assetId.Value - 1;
        if (index < Prefabs.Count)
        {
            prefab = Prefabs[index];
            return true;
        }
        else
        {
            prefab = default;
            return false;
        }
    }

    int IComparer<T>.Compare(T x, T y)
    {
        // Orders by the item's asset id, then by variant key.
        var r = x.Item.AssetId.CompareTo(y.Item.AssetId);
        return r != 0 ? r : x.VariantKey.CompareTo(y.VariantKey);
    }
    bool IEqualityComparer<Key>.Equals(Key x, Key y)
    {
        // Items compare by reference equality, and variant keys by ordinal string comparison.
        return x.Item == y.Item && x.VariantKey.Equals(y.VariantKey, System.StringComparison.Ordinal);
    }
    int IEqualityComparer<Key>.GetHashCode(Key obj)
    {
        // Mixes the item and variant key hashes with fixed multipliers; unchecked lets the
        // multiplication wrap instead of throwing.
        return unchecked(((-1695595685 * -1521134295) + obj.Item.GetHashCode()) * -1521134295 + obj.VariantKey.GetHashCode());
    }

    public struct Key
    {
        public ItemDefinition Item;
        public string VariantKey;

        public override string ToString() => $"{Item.name}: {VariantKey}";
    }
}
