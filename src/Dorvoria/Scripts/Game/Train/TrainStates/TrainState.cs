using System;

/// <summary>State of the train's state machine (<see cref="Train"/>); a flag each, so components can select several.</summary>
[Flags]
public enum TrainState
{
    /// <summary>Rising from underground to the landing site's surface.</summary>
    Surface = 1,
    /// <summary>Unpacking on the surface; finished, the drillship stands deployed at the site.</summary>
    Deploy = 2,
    /// <summary>Packing on the surface before leaving.</summary>
    Pack = 4,
    /// <summary>Digging from the surface down under the landing site.</summary>
    Underground = 8,
    /// <summary>Travelling underground between sites.</summary>
    Travel = 16,

    // Names the scripts of other versions use for the same states.
    MoveToSurface = Surface,
    MoveToUnderground = Underground,
    Depot = Travel,
    /// <summary>States in which the train stands on the site's tracks.</summary>
    Deployed = Surface | Deploy | Pack | Underground,
}
