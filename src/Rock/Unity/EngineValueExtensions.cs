using System.Text;
using UnityEngine;

// Names of the layers in a mask.
public static class LayerMaskExtensions
{
    // The names of the layers set in the mask, separated by ", " (unnamed layers by number).
    public static string GetNames(this LayerMask mask)
    {
        var names = new StringBuilder();
        for (int layer = 0; layer < 32; layer++)
        {
            if ((mask.value & (1 << layer)) == 0)
                continue;
            string name = LayerMask.LayerToName(layer);
            names.Append(names.Length > 0 ? ", " : "").Append(string.IsNullOrEmpty(name) ? layer.ToString() : name);
        }
        return names.ToString();
    }
}

// A 64-bit key from a 128-bit hash.
public static class Hash128Extensions
{
    public static unsafe ulong GetHashLong(this Hash128 hash)
    {
        var halves = (ulong*)&hash;
        return halves[0] ^ halves[1];
    }
}
