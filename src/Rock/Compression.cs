using System.IO;
using System.IO.Compression;

/// <summary>Deflate compression of saved byte data (map memory layers).</summary>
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
}
