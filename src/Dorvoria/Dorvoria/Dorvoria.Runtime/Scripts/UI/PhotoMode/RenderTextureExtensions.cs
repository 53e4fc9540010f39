using UnityEngine;

/// <summary>
/// Extensions for <see cref="RenderTexture"/>
/// </summary>
public static class RenderTextureExtensions
{
    /// <summary>
    /// Reads the render texture back and encodes it as an image file of <paramref name="format"/>, with or without alpha
    /// </summary>
    public static byte[] GetData(this RenderTexture renderTexture, bool alpha, TextureExportFormat format)
    {
        bool hdr = format == TextureExportFormat.EXR;
        var texture = new Texture2D(renderTexture.width, renderTexture.height,
            hdr ? TextureFormat.RGBAHalf : alpha ? TextureFormat.RGBA32 : TextureFormat.RGB24, false, hdr);
        var previous = RenderTexture.active;
        try
        {
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0, false);
            texture.Apply();
            switch (format)
            {
                case TextureExportFormat.TGA: return texture.EncodeToTGA();
                case TextureExportFormat.JPG: return texture.EncodeToJPG();
                case TextureExportFormat.EXR: return texture.EncodeToEXR();
                default: return texture.EncodeToPNG();
            }
        }
        finally
        {
            RenderTexture.active = previous;
            Object.DestroyImmediate(texture);
        }
    }
}
