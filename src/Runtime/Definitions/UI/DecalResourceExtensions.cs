using System;
using System.IO;
using Unity.Burst.CompilerServices;
using UnityEngine;

/// <summary>
/// Extensions for <see cref="DecalResource"/>
/// </summary>
public static class DecalResourceExtensions
{
    /// <summary>
    /// Sets the decal texture to an error texture
    /// </summary>
    public static void SetErrorTexture(this DecalResource decal, Texture2D errorTexture)
    {
        // An existing texture is overwritten in place so references to it show the error image.
        // Otherwise a copy is assigned, so the shared error texture is never changed.
        Texture2D decalTexture = decal.Resource as Texture2D;
        if (decalTexture != null)
        {
            if (errorTexture != null)
            {
                decalTexture.LoadRawTextureData(errorTexture.GetRawTextureData<byte>());
                decalTexture.Apply();
            } else
            {
                // With no error texture the existing one is reduced to 4x4.
                decalTexture.Reinitialize(4, 4);
            }
        }
        else
        {
            decal.Resource = errorTexture != null ? UnityEngine.Object.Instantiate(errorTexture) : null;
        }
    }

    /// <summary>
    /// Replaces the definitions texture with the texture from the file at the path and sets definition name to the file name
    /// </summary>
    public static bool Replace(this DecalResource decal, string decalPath)
    {
        try
        {
            // Replace(byte[]) always leaves Resource holding a Texture2D, so it can be named even
            // when decoding failed.
            bool result = decal.Replace(File.ReadAllBytes(decalPath));
            string name = Path.GetFileName(decalPath);
            decal.name = name;
            decal.Resource.name = name;
            return result;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return false;
        }
    }
    /// <summary>
    /// Replaces the definitions texture with the texture decoded from <paramref name="textureBytes"/>
    /// </summary>
    public static bool Replace(this DecalResource decal, byte[] textureBytes)
    {
        // The existing texture is reused so references stay valid. LoadImage resizes the 8x8 start
        // size to the decoded image.
        Texture2D decalTexture = decal.Resource as Texture2D;
        if (decalTexture == null)
        {
            decalTexture = new Texture2D(8, 8, TextureFormat.ARGB32, true);
            decal.Resource = decalTexture;
        }
        else
        {
            decalTexture.Reinitialize(8, 8, TextureFormat.ARGB32, true);
        }
        if (decalTexture.LoadImage(textureBytes))
        {
            decalTexture.CompressResize(false);
            return true;
        }
        return false;
    }
}
