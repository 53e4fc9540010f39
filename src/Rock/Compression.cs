using System.IO;
using System.IO.Compression;
using UnityEngine.Networking;

/// <summary>Deflate compression of saved and sent byte data (map memory layers).</summary>
public static class Compression
{
    public static byte[] Compress(byte[] data)
    {
        using var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionLevel.Optimal))
            deflate.Write(data, 0, data.Length);
        return output.ToArray();
    }

    /// <summary>The data decompressed, at most <paramref name="maxLength"/> bytes (fewer when the data holds fewer).</summary>
    public static byte[] Decompress(byte[] data, int maxLength)
    {
        var result = new byte[maxLength];
        int length = 0;
        using (var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
        {
            int read;
            while (length < maxLength && (read = deflate.Read(result, length, maxLength - length)) > 0)
                length += read;
        }
        if (length < maxLength)
            System.Array.Resize(ref result, length);
        return result;
    }

    /// <summary>Writes the data compressed, after its compressed length.</summary>
    public static void WriteCompressed(NetworkWriter writer, byte[] data)
    {
        byte[] compressed = Compress(data);
        writer.WritePackedUInt32((uint)compressed.Length);
        writer.WriteBytes(compressed);
    }

    /// <summary>Reads data written by <see cref="WriteCompressed"/> into the array (of the data's size).</summary>
    public static void ReadCompressed(NetworkReader reader, byte[] target)
    {
        byte[] data = Decompress(reader.ReadBytes((int)reader.ReadPackedUInt32()), target.Length);
        System.Array.Copy(data, target, data.Length);
    }
}
