/*
 * Paint segment data: named element bytes plus left, right and top module positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataPaintSegment : DataComponent
{
    public Dictionary<string, byte> Elements = new Dictionary<string, byte>();

    public Vector3Int[] LeftModules;

    public Vector3Int[] RightModules;

    public Vector3Int[] TopModules;

    /// <summary>
    /// Segments are equal only when all three position arrays pass EqualsElements and the element
    /// maps pass SetEquals.
    /// </summary>
    public bool Equals(DataPaintSegment other)
    {
        return LeftModules.EqualsElements(other.LeftModules) && RightModules.EqualsElements(other.RightModules) && TopModules.EqualsElements(other.TopModules) && Elements.SetEquals(other.Elements);
    }
}
