// Stand-in for UnityEngine.ScreenCapture and UnityEngine.U2D's sprite data access: nothing is drawn here, so a screenshot
// is a texture of the screen's size; a sprite keeps the texture coordinates set on it.
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false);
    }
}

namespace UnityEngine.U2D
{
    public static class SpriteDataAccessExtensions
    {
        public static void SetVertexAttribute<T>(this Sprite sprite, VertexAttribute channel, NativeArray<T> src) where T : struct
        {
            if (channel == VertexAttribute.TexCoord0) sprite.m_uv = src.Reinterpret<Vector2>().ToArray();
        }
    }
}
