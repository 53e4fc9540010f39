/*
 * Turns the map memory layer for the map's current island level and surface into a fog texture
 * over the map. Each frame, UpdateTexture rebuilds the CPU-side memory texture whenever the memory
 * resolution changes, and re-uploads pixels only when the layer's data array or version differs
 * from the cached one. UploadPixels inverts the bytes into an alpha texture and blits it into a
 * fixed-size render texture shown by the RawImage, optionally through an upscale material.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MapFogOfWar : MonoBehaviour
{
    // The generated texture will be this big
    // Try to pick a power of two just to be nice
    [SerializeField]
    [Tooltip("Resolution of generated texture")]
    private int m_maskSize = 1024;

    [NotNull]
    [SerializeField]
    private MapUi m_mapUi;

    // The image displaying the fog of war
    [NotNull]
    [SerializeField]
    [Tooltip("Image for covering undiscovered areas of map")]
    private RawImage m_fogOfWar;

    // The material used when blitting the map memory texture into the mask, can contain things like pixelation
    [SerializeField]
    [Tooltip("Material used for blitting from map memory texture to mask")]
    private Material m_upscaleMaterial;

    private Texture2D m_memoryTexture;
    private RenderTexture m_maskTexture;
    private Color[] m_colors = EmptyArray<Color>.Value;
    private MapMemory m_memory;
    private MapMemoryLayer m_currentLayer;

    private void Awake()
    {
        // The mask size is fixed here, and the memory texture can be any resolution, because the
        // blit in UploadPixels scales it to fill the mask.
        m_maskTexture = new RenderTexture(m_maskSize, m_maskSize, 0, RenderTextureFormat.ARGB32);
        m_fogOfWar.texture = m_maskTexture;
        m_fogOfWar.enabled = true;
    }

    private void OnDestroy()
    {
        DestroyImmediate(m_maskTexture, true);
        ReleaseTexture();
    }

    private void OnEnable()
    {
        // MapMemory is looked up again on every enable, so the fog follows whichever island is
        // current at that moment.
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
        UpdateTexture();
    }

    private void Update()
    {
        UpdateTexture();
    }

    private void CreateTexture(Vector2I resolution)
    {
        ReleaseTexture();
        m_memoryTexture = new Texture2D(resolution.x, resolution.y, TextureFormat.Alpha8, false);
        // Array.Resize keeps any old entries, but UploadPixels overwrites every one of the width *
        // height colors before they are used.
        Array.Resize(ref m_colors, m_memoryTexture.width * m_memoryTexture.height);
    }

    private void ReleaseTexture()
    {
        if (m_memoryTexture != null)
        {
            DestroyImmediate(m_memoryTexture, true);
            m_memoryTexture = null;
        }
    }

    private void UpdateTexture()
    {
        Vector2I resolution = m_memory.Resolution;

        if (m_memoryTexture == null || m_memoryTexture.width != resolution.x || m_memoryTexture.height != resolution.y)
        {
            CreateTexture(resolution);
            // The cached layer is cleared so the layer from the old size is not treated as already
            // uploaded to the new texture.
            m_currentLayer = default;
        }

        MapMemoryLayer layer = m_memory[m_mapUi.IslandLevel, m_mapUi.Surface];

        // Layers are compared by array reference and version, not by content, so a change to the
        // data must come with a new array or a bumped version to show up.
        if (m_currentLayer.Data != layer.Data || m_currentLayer.Version != layer.Version)
        {
            m_currentLayer = layer;
            UploadPixels();
        }
    }

    private void UploadPixels()
    {
        int width = m_memoryTexture.width;
        int height = m_memoryTexture.height;
        byte[] data = m_currentLayer.Data;

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // Row-major indexing: with width 1024, pixel (3, 2) reads byte 2051.
                int index = x + y * width;
                // Bytes are inverted so that 0 gives full fog (1.0) and 255 gives none; for
                // example, 128 gives 1 - 128/255 ≈ 0.498.
                float color = 1.0f - (data[index] / 255.0f);
                m_colors[index] = new Color(color, color, color, color);
            }
        }

        m_memoryTexture.SetPixels(m_colors);
        m_memoryTexture.Apply(false);

        if (m_upscaleMaterial != null)
        {
            Graphics.Blit(m_memoryTexture, m_maskTexture, m_upscaleMaterial);
        }
        else
        {
            Graphics.Blit(m_memoryTexture, m_maskTexture);
        }
    }
}
