using System;

/// <summary>What vegetation placed by the <see cref="TerrainBuilder"/> must not overlap.</summary>
[Flags]
public enum PlacementFlags
{
    None = 0,
    CollideWithObjects = 1,
    CollideWithTrees = 2,
    CollideWithDetails = 4,
}
