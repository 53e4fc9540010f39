using System;

/// <summary>Animation state of a packable module (<see cref="Packable"/>); a flag each, so components can select several.</summary>
[Flags]
public enum PackableState
{
    Closed = 1,
    Opening = 2,
    StandBy = 4,
    Running = 8,
    Closing = 16,

    // Names the scripts of other versions use: a target of Deploying or Packing is validated to the final state.
    Packed = Closed,
    Deploying = Opening,
    Deployed = Running,
    Packing = Closing,
}
