using System;

/// <summary>How a <see cref="MiningEvent"/> came about; sent over the network as one byte.</summary>
[Flags]
public enum MiningFlags : byte
{
    None = 0,
    /// <summary>Mined by a player (not by the drillship or a drone)</summary>
    Player = 1 << 0,
    /// <summary>The target inventory could not take all of it</summary>
    Full = 1 << 1,
    PlaySound = 1 << 2,
}
