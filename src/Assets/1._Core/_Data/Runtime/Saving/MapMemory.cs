/*
 * Keeps a byte grid of revealed cells for each island level, with two layers per level: one for
 * the surface and one for below it. The grid covers a rectangle of m_mapSize centred on
 * m_mapCenter. World positions are shifted into map space by GetMapPosition and handed, with the
 * cell size and resolution, to MapMemoryLayer, which does the per-cell work. OnAfterDeserialize
 * sizes the layers from the level count and resolution. Network sync sends every layer only in the
 * initial state, and save/load keeps one compressed entry per layer.
 */
using System;
using JetBrains.Annotations;
using Rock;
using Rock.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class MapMemory : NetworkBehaviour, IPersistentBehaviour<DataMapMemory>, ISerializationCallbackReceiver
{
    [SerializeField] private Vector2 m_mapSize = Vector2.zero;
    [SerializeField] private Vector2 m_mapCenter = Vector2.zero;
    [SerializeField] private float m_cellSize = 16f;
    [SerializeField, NotNull] private IslandLevels m_levels;

    private MapMemoryLayer[] m_layers = EmptyArray<MapMemoryLayer>.Value;

    [Display]
    public Vector2I Resolution => (m_mapSize / m_cellSize).Ceil().ToVector2I();
    public float CellSize => m_cellSize;

    public int LayerCount => m_layers.Length;

    public ref MapMemoryLayer this[int layerIndex] => ref m_layers[layerIndex];

    public ref MapMemoryLayer this[int islandLevel, bool surface]
    {
        // Layers are interleaved per level, so level 2 surface is index 4 and level 2 underground
        // is index 5.
        get => ref m_layers[islandLevel * 2 + (surface ? 0 : 1)];
    }

    [Button]
    public void RevealAll()
    {
        for (int i = 0; i < m_layers.Length; i++)
        {
            m_layers[i].Reset(true);
        }
    }

    [Button]
    public void ClearAll()
    {
        for (int i = 0; i < m_layers.Length; i++)
        {
            m_layers[i].Reset(false);
        }
    }

    public void Reset(int islandLevel, bool surface, bool isVisible)
    {
        this[islandLevel, surface].Reset(isVisible);
    }

    public bool IsVisibleSurfaceOrUnderground(int islandLevel, Vector2 worldPosition)
    {
        return IsVisible(islandLevel, surface: true, worldPosition) || IsVisible(islandLevel, surface: false, worldPosition);
    }

    public bool IsVisibleEitherLevel(int level1, int level2, bool surface, Vector2 worldPosition)
    {
        return IsVisible(level1, surface, worldPosition) || IsVisible(level2, surface, worldPosition);
    }

    public bool IsVisible(int islandLevel, bool surface, Vector2 worldPosition)
    {
        return this[islandLevel, surface].IsVisible(GetMapPosition(worldPosition), m_cellSize, Resolution);
    }

    public void SetCircle(int islandLevel, bool surface, Vector2 worldPosition, float radius)
    {
        this[islandLevel, surface].SetCircle(GetMapPosition(worldPosition), m_cellSize, Resolution, radius);
    }

    public Vector2 GetMapPosition(Vector2 worldPosition)
    {
        // Moves the origin to the map's lower corner, e.g. size (100, 64) and centre (10, 0) turn
        // world (10, 0) into (50, 32) and world (-40, -32) into (0, 0).
        return worldPosition + m_mapSize / 2f - m_mapCenter;
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Only the initial state carries layer data; later calls return false, so reveals made
        // after spawn are not sent by this method.
        if (initialState)
        {
            foreach (MapMemoryLayer layer in m_layers)
            {
                Compression.WriteCompressed(writer, layer.Data);
            }

            return true;
        }

        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            // Layers are read in the same order they were written, so both sides need the same
            // layer count.
            for (int i = 0; i < m_layers.Length; i++)
            {
                Compression.ReadCompressed(reader, m_layers[i].Data);
            }
        }
    }

    void IPersistentBehaviourBase<DataMapMemory>.Save(DataMapMemory data)
    {
        data.Data = m_layers.Select(s => s.Save());
    }

    void IPersistentBehaviour<DataMapMemory>.Load(DataMapMemory data)
    {
        // Saved entries beyond the current layer count are ignored, and layers with no saved entry
        // are cleared to hidden.
        int count = Math.Min(m_layers.Length, data.Data.Length);

        for (int i = 0; i < count; i++)
        {
            m_layers[i].Load(data.Data[i]);
        }

        for (int i = count; i < m_layers.Length; i++)
        {
            m_layers[i].Reset(false);
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize() { }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        if (m_levels != null)
        {
            int newCount = m_levels.Levels.Count * 2; // each level has 2 variants inside and outside the surface
            // Resize keeps existing layers up to the new count; added entries start with null Data
            // and are allocated below.
            Array.Resize(ref m_layers, newCount);

            Vector2I resolution = Resolution;
            int arraySize = resolution.x * resolution.y;
            for (int i = 0; i < m_layers.Length; i++)
            {
                // A resolution change reallocates the array zeroed, which drops previously
                // revealed cells.
                if (m_layers[i].Data == null || m_layers[i].Data.Length != arraySize)
                {
                    m_layers[i].Data = new byte[arraySize];
                }
            }
        }
    }
}
