using UnityEngine;

/// <summary>
/// Extensions for <see cref="Texture2D"/>
/// </summary>
public static class Texture2DExtensions
{
    /// <summary>
    /// Scales the texture up to whole 4x4 blocks, which block compression needs, then compresses it
    /// </summary>
    public static void CompressResize(this Texture2D texture, bool highQuality)
    {
        int width = (texture.width + 3) / 4 * 4;
        int height = (texture.height + 3) / 4 * 4;
        if (width != texture.width || height != texture.height)
        {
            RenderTexture previous = RenderTexture.active;
            RenderTexture temporary = RenderTexture.GetTemporary(width, height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
            Graphics.Blit(texture, temporary);
            RenderTexture.active = temporary;
            texture.Reinitialize(width, height);
            texture.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            texture.Apply();
            RenderTexture.active = previous;
            RenderTexture.ReleaseTemporary(temporary);
        }
        texture.Compress(highQuality);
    }
}
