using System;
using System.Collections.Generic;
using UnityEngine;

// Items at 2D positions kept in square cells of a hash table, to find those within a rectangle quickly.
public class HashGrid<T>
{
    private readonly float m_cellSize;
    private readonly Dictionary<(int x, int y), List<(Vector2 position, T item)>> m_cells;
    private readonly IEqualityComparer<T> m_comparer = EqualityComparer<T>.Default;

    // 'cellCapacity' cells and 'capacity' items are expected.
    public HashGrid(float cellSize, int cellCapacity, int capacity)
    {
        m_cellSize = cellSize;
        m_cells = new Dictionary<(int, int), List<(Vector2, T)>>(cellCapacity);
    }

    private (int, int) GetCell(Vector2 position) => ((int)Math.Floor(position.x / m_cellSize), (int)Math.Floor(position.y / m_cellSize));

    public void Add(Vector2 position, T item)
    {
        var cell = GetCell(position);
        if (!m_cells.TryGetValue(cell, out var list)) m_cells.Add(cell, list = new List<(Vector2, T)>(4));
        list.Add((position, item));
    }

    public bool Remove(Vector2 position, T item)
    {
        if (!m_cells.TryGetValue(GetCell(position), out var list)) return false;
        for (int i = 0; i < list.Count; i++)
        {
            if (!m_comparer.Equals(list[i].item, item)) continue;
            list.RemoveAt(i);
            return true;
        }
        return false;
    }

    // Adds to 'results' the items whose position lies within [min, max] (x and y).
    public void Get(Vector2 min, Vector2 max, List<T> results)
    {
        var (minX, minY) = GetCell(min);
        var (maxX, maxY) = GetCell(max);
        for (int x = minX; x <= maxX; x++)
        for (int y = minY; y <= maxY; y++)
        {
            if (!m_cells.TryGetValue((x, y), out var list)) continue;
            foreach (var (position, item) in list)
                if (position.x >= min.x && position.y >= min.y && position.x <= max.x && position.y <= max.y) results.Add(item);
        }
    }

    public void Clear()
    {
        m_cells.Clear();
    }
}
