// Stand-in for the Unity engine (Texture, Texture2D, RenderTexture, Sprite, ImageConversion and the texture enums): textures
// keep their size, format and settings; Texture2D keeps a managed pixel array; PNG/JPEG headers give LoadImage its size,
// EncodeToTGA writes an uncompressed TGA and EncodeToPNG/JPG/EXR write the pixels as a plain PNG (no JPEG or EXR codec here);
// nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12, BGRA32 = 14, RGBAHalf = 17 }
    public enum TextureWrapMode { Repeat }
    public enum FilterMode { Point, Bilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public static ulong currentTextureMemory, desiredTextureMemory, targetTextureMemory, totalTextureMemory, nonStreamingTextureMemory;
        public static ulong nonStreamingTextureCount, streamingTextureCount, streamingRendererCount, streamingMipmapUploadCount;
        public static ulong streamingTextureLoadingCount, streamingTexturePendingLoadCount;

        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public virtual bool isReadable => false;
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0f, height > 0 ? 1f / height : 0f);
    }

    public class Texture2D : Texture
    {
        private static Texture2D s_white, s_red;
        public static Texture2D whiteTexture => s_white ??= Filled(new Color(1f, 1f, 1f, 1f));
        public static Texture2D redTexture => s_red ??= Filled(new Color(1f, 0f, 0f, 1f));
        private static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); t.SetPixels(new[] { c, c, c, c, c, c, c, c, c, c, c, c, c, c, c, c }); return t; }

        private Color[] m_pixels;
        private bool m_readable = true;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) => Reinitialize(width, height, textureFormat, mipChain);

        public TextureFormat format { get; private set; }
        public bool ignoreMipmapLimit { get; set; }
        public override bool isReadable => m_readable;
        private Color[] Pixels => m_pixels ??= new Color[width * height];

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, false);
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            base.width = width; base.height = height; this.format = format; m_pixels = null;
            return true;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge whatever wrapModeU and wrapModeV
        /// hold, where Unity repeats them under Repeat wrap.
        /// </summary>
        public Color GetPixel(int x, int y) => Pixels.Length == 0 ? default : Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            return Color.Lerp(Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx), Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx), fy);
        }
        public Color[] GetPixels() => (Color[])Pixels.Clone();
        public void SetPixels(Color[] colors) => Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < Pixels.Length; i++) Pixels[i] = colors[i]; }
        /// <summary>
        /// Always four RGBA bytes per pixel whatever the format, in a fresh array, so writes to it
        /// never reach the pixels; Unity returns the texture's own data in its stored format.
        /// </summary>
        public NativeArray<T> GetRawTextureData<T>() where T : struct => new NativeArray<byte>(Rgba(), Allocator.None).Reinterpret<T>();
        public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct
        {
            var bytes = data.Reinterpret<byte>();
            for (int i = 0; i < Pixels.Length && 4 * i + 3 < bytes.Length; i++) Pixels[i] = new Color32(bytes[4 * i], bytes[4 * i + 1], bytes[4 * i + 2], bytes[4 * i + 3]);
        }
        private byte[] Rgba()
        {
            var bytes = new byte[Pixels.Length * 4];
            for (int i = 0; i < Pixels.Length; i++)
            {
                Color32 c = Pixels[i];
                bytes[4 * i] = c.r; bytes[4 * i + 1] = c.g; bytes[4 * i + 2] = c.b; bytes[4 * i + 3] = c.a;
            }
            return bytes;
        }
        /// <summary>
        /// Only the readable flag changes; pixel reads still work after makeNoLongerReadable, while
        /// Unity refuses to read a texture that is not readable.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { if (makeNoLongerReadable) m_readable = false; }
        /// <summary>
        /// Copies nothing; Unity reads the rectangle from the active render target into the pixels.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }
        /// <summary>
        /// Only the format changes, to DXT1 from RGB24 and DXT5 from anything else; Unity also
        /// re-encodes the pixel data.
        /// </summary>
        public void Compress(bool highQuality) => format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5;

        /// <summary>
        /// Only the size is taken from a PNG or JPEG header; the pixels are reset to zero and the
        /// format kept, while Unity decodes the image into the pixels.
        /// </summary>
        internal bool Load(byte[] data, bool markNonReadable)
        {
            if (!ImageSize(data, out int w, out int h)) return false;
            Reinitialize(w, h, format, false);
            m_readable = !markNonReadable;
            return true;
        }

        private static bool ImageSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d == null || d.Length < 24) return false;
            if (d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
                return true;
            }
            if (d[0] != 0xFF || d[1] != 0xD8) return false;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) return false;
                int marker = d[i + 1], len = d[i + 2] << 8 | d[i + 3];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    h = d[i + 5] << 8 | d[i + 6];
                    w = d[i + 7] << 8 | d[i + 8];
                    return true;
                }
                i += 2 + len;
            }
            return false;
        }

        internal byte[] EncodeTga()
        {
            byte[] rgba = Rgba(), tga = new byte[18 + rgba.Length];
            tga[2] = 2; tga[12] = (byte)width; tga[13] = (byte)(width >> 8); tga[14] = (byte)height; tga[15] = (byte)(height >> 8); tga[16] = 32; tga[17] = 8;
            for (int i = 0; i < rgba.Length; i += 4) { tga[18 + i] = rgba[i + 2]; tga[19 + i] = rgba[i + 1]; tga[20 + i] = rgba[i]; tga[21 + i] = rgba[i + 3]; }
            return tga;
        }

        internal byte[] EncodePng()
        {
            var raw = new MemoryStream();
            byte[] rgba = Rgba();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                raw.Write(rgba, y * width * 4, width * 4);
            }
            byte[] bytes = raw.ToArray();
            var z = new MemoryStream();
            z.WriteByte(0x78); z.WriteByte(0x01);
            using (var deflate = new DeflateStream(z, CompressionLevel.Fastest, true)) deflate.Write(bytes, 0, bytes.Length);
            uint a = 1, b = 0;
            foreach (byte x in bytes) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteBE(z, b << 16 | a);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new MemoryStream();
            WriteBE(header, (uint)width); WriteBE(header, (uint)height);
            header.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(png, "IHDR", header.ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            WriteBE(s, (uint)data.Length);
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) body[i] = (byte)type[i];
            data.CopyTo(body, 4);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in body)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteBE(s, ~crc);
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.Load(data, markNonReadable);
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.Load(data, false);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodePng();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodePng();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodePng();
        public static byte[] EncodeToEXR(this Texture2D tex) => tex.EncodePng();
        public static byte[] EncodeToTGA(this Texture2D tex) => tex.EncodeTga();
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        private bool m_created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width; this.height = height; this.depth = depth; this.format = format;
        }
        public RenderTexture(int width, int height, int depth, DefaultFormat format)
            : this(width, height, depth, format == DefaultFormat.HDR ? RenderTextureFormat.DefaultHDR : RenderTextureFormat.Default) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool Create() => m_created = true;
        public bool IsCreated() => m_created;
        public void Release() => m_created = false;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite)
            => new RenderTexture(width, height, depthBuffer, format) { m_created = true };
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.Release(); }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public Bounds bounds => new Bounds(new Vector3((rect.width * 0.5f - pivot.x) / pixelsPerUnit, (rect.height * 0.5f - pivot.y) / pixelsPerUnit, 0f),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0.2f));

        internal Vector2[] m_uv;

        public Vector2[] uv
        {
            get
            {
                if (m_uv != null) return (Vector2[])m_uv.Clone();
                float w = texture != null && texture.width > 0 ? texture.width : 1f, h = texture != null && texture.height > 0 ? texture.height : 1f;
                // Always the four rect corners, top-left, top-right, bottom-left, bottom-right,
                // divided by the texture size; a Tight sprite in Unity can have more vertices and
                // UVs.
                return new[] { new Vector2(rect.xMin / w, rect.yMax / h), new Vector2(rect.xMax / w, rect.yMax / h), new Vector2(rect.xMin / w, rect.yMin / h), new Vector2(rect.xMax / w, rect.yMin / h) };
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default, bool generateFallbackPhysicsShape = false)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border };
    }
}
