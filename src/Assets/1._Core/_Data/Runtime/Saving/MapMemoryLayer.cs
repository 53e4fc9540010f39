/*
 * Holds one layer's visibility bytes in row-major order (index y * width + x), where 0 means
 * hidden and any higher value counts as visible. Version is bumped whenever the contents may have
 * changed.
 */
using System;
using Rock;
using UnityEngine;

public struct MapMemoryLayer
{
    public byte[] Data;
    public long Version;

    public void Reset(bool isVisible)
    {
        if (isVisible)
        {
            Data.Fill(255);
        }
        else
        {
            Array.Clear(Data, 0, Data.Length);
        }

        Version++;
    }

    public void SetCircle(Vector2 mapPosition, float cellSize, Vector2I resolution, float radius)
    {
        // The clamped square bounding the circle limits the scan to cells that could lie inside
        // the radius.
        Vector2I minIndex = Vector2I.Max(Vector2I.Zero, ((mapPosition - radius * Vector2.one) / cellSize).Floor().ToVector2I());
        Vector2I maxIndex = Vector2I.Min(new Vector2I(resolution.x - 1, resolution.y - 1), ((mapPosition + radius * Vector2.one) / cellSize).Ceil().ToVector2I());

        Vector2I index = default;
        float radiusSq = radius * radius;
        int width = resolution.x;
        bool changed = false;
        for (index.x = minIndex.x; index.x <= maxIndex.x; index.x++)
        for (index.y = minIndex.y; index.y <= maxIndex.y; index.y++)
        {
            float distanceSq = (((Vector2) index + Vector2.one * 0.5f) * cellSize - mapPosition).sqrMagnitude;
            if (distanceSq < radiusSq)
            {
                float distance = Mathf.Sqrt(distanceSq);
                // Fades from 255 at radius - 4 cells to 0 at radius - 1 cell, e.g. radius 64 and
                // cell 16 give 255 at distance 0, 128 at 24, and 0 from 48 on.
                byte visibility = (byte) Mathf.RoundToInt(Mathf.Clamp01(Mathf.InverseLerp(radius - cellSize, radius - cellSize * 4f, distance)) * 255f);
                ref byte value = ref Data[index.y * width + index.x];
                // Taking the max means revealing never lowers a cell, and Version only changes if
                // some cell rose.
                byte newValue = Math.Max(visibility, value);
                if (value != newValue)
                {
                    value = newValue;
                    changed = true;
                }
            }
        }

        if (changed)
        {
            Version++;
        }
    }

    public bool IsVisible(Vector2 mapPosition, float cellSize, Vector2I resolution)
    {
        // Positions outside the grid are treated as not visible instead of indexing out of range.
        Vector2I index = (mapPosition / cellSize).Floor().ToVector2I();
        return (index.x >= 0 && index.y >= 0 && index.x < resolution.x && index.y < resolution.y) && Data[index.y * resolution.x + index.x] > 0;
    }

    public DataMapMemory.LayerData Save()
    {
        return new DataMapMemory.LayerData
        {
            Data = Compression.Compress(Data)
        };
    }

    public void Load(DataMapMemory.LayerData serialized)
    {
        // Input of exactly the layer's size is taken as raw bytes and copied; anything else is
        // decompressed, and a result of the wrong size clears the layer.
        byte[] decompressed = serialized.Data.Length == Data.Length ? serialized.Data.CloneArray() : Compression.Decompress(serialized.Data, Data.Length);

        if (decompressed.Length == Data.Length)
        {
            Data = decompressed;
        }
        else
        {
            Array.Clear(Data, 0, Data.Length);
        }

        Version++;
    }
}
