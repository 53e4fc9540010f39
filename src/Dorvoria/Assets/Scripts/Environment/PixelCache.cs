using System.Collections.Generic;
using UnityEngine;

/// <summary>The pixels of a texture, read once, sampled by column and row (a vegetation mask).</summary>
public readonly struct PixelData
{
    private readonly Color[] m_pixels;
    public readonly int Width;
    public readonly int Height;

    public PixelData(Texture2D texture)
    {
        m_pixels = texture.GetPixels();
        Width = texture.width;
        Height = texture.height;
    }

    public bool IsValid => m_pixels != null && Width > 0 && Height > 0 && m_pixels.Length >= Width * Height;

    public Color this[int x, int y] => m_pixels[y * Width + x];
}

/// <summary>Pixels of textures, read from each texture the first time it is asked for; unreadable textures give none.</summary>
public class PixelCache
{
    private readonly Dictionary<Texture2D, PixelData> m_pixels = new Dictionary<Texture2D, PixelData>();

    public bool TryGetValue(Texture2D texture, out PixelData data)
    {
        if (m_pixels.TryGetValue(texture, out data))
            return true;

        if (!texture.isReadable)
            return false;

        data = new PixelData(texture);
        m_pixels.Add(texture, data);
        return true;
    }
}
