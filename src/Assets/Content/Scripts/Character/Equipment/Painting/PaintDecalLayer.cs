using System;

/// <summary>Parts of a drillship a paint pattern or decal applies to; sent over the network as one byte.</summary>
[Flags]
public enum PaintDecalLayer : byte
{
    Exterior = 1 << 0,
    Interior = 1 << 1,
    Guts = 1 << 2,
    Drill = 1 << 3,
    Hull = 1 << 4,
    Wings = 1 << 5,
    All = Exterior | Interior | Guts | Drill | Hull | Wings,
}
