using System;

/// <summary>
/// When the drillship's cinematic camera is shown (an option): on travel, on loading a state, both, or never.
/// </summary>
[Flags]
public enum CinematicCameraMode
{
    Never = 0,
    Travel = 1,
    StateLoad = 2,
    Always = Travel | StateLoad,
}
