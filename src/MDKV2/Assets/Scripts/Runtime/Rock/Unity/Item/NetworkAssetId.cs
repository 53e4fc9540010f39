using System;
using UnityEngine.Networking;

/// <summary>Index of a prefab in a network collection, the same in every game of a build; zero stands for none.</summary>
public readonly struct NetworkAssetId : IEquatable<NetworkAssetId>
{
    public static readonly NetworkAssetId Zero = default;

    public readonly uint Value;

    public NetworkAssetId(uint value) => Value = value;

    public bool IsEmpty => Value == 0;

    public bool Equals(NetworkAssetId other) => Value == other.Value;
    public override bool Equals(object obj) => obj is NetworkAssetId other && Equals(other);
    public override int GetHashCode() => (int)Value;
    public override string ToString() => Value.ToString();
}

public static class NetworkAssetIdSerialization
{
    public static void Write(NetworkWriter writer, NetworkAssetId assetId) => writer.WritePackedUInt32(assetId.Value);

    public static NetworkAssetId ReadAssetId(NetworkReader reader) => new NetworkAssetId(reader.ReadPackedUInt32());
}
