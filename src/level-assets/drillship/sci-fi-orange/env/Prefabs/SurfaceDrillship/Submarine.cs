/*
 * Drillship variant that is always indestructible and safe, and serves its grids from a serialized
 * array.
 */
using UnityEngine;

public class Submarine : Drillship
{
    /// <summary>
    /// Defaults to an empty array, so GridCount is 0 rather than failing on null.
    /// </summary>
    [SerializeField] private GridContainer[] m_grids = EmptyArray<GridContainer>.Value;

    public override bool Indestructible => true;

    public override int GridCount => m_grids.Length;

    public override bool IsSafe => true;

    public override GridContainer GetGrid(int index)
    {
        // The index is not range-checked, so a bad index throws the array's
        // IndexOutOfRangeException.
        return m_grids[index];
    }
}
