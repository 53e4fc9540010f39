using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;

// Deflate compression of the map memory layers, as saved and as sent to clients.
public static class Compression
{
    public static byte[] Compress(byte[] data)
    {
        using (var output = new MemoryStream())
        {
            using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true))
                deflate.Write(data, 0, data.Length);
            return output.ToArray();
        }
    }

    // All the data inflates to; 'length' is the size expected (the caller checks it).
    public static byte[] Decompress(byte[] data, int length)
    {
        using (var inflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
        using (var output = new MemoryStream(length))
        {
            inflate.CopyTo(output);
            return output.ToArray();
        }
    }

    public static void WriteCompressed(NetworkWriter writer, byte[] data)
    {
        byte[] compressed = Compress(data);
        writer.WritePackedUInt32((uint)compressed.Length);
        writer.WriteBytes(compressed);
    }

    // Inflates what WriteCompressed wrote into the target, up to its length.
    public static void ReadCompressed(NetworkReader reader, byte[] target)
    {
        byte[] compressed = reader.ReadBytes((int)reader.ReadPackedUInt32());
        using (var inflate = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
        {
            int read, total = 0;
            while (total < target.Length && (read = inflate.Read(target, total, target.Length - total)) > 0)
                total += read;
        }
    }
}
