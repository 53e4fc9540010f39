using System;

/// <summary>
/// Kind of a target. The two low bits hold its priority for enemies (1 highest, 2, 3, then 0 lowest).
/// </summary>
[Flags]
public enum TargetTags : uint
{
    None = 0,
    Player = 1 << 2,
    Military = 1 << 3,
    All = uint.MaxValue,
}
