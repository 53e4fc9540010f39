using System;

/// <summary>Parts of the UI that <see cref="UiLayerSwitch"/> shows and hides (<see cref="UiLayerAssignment"/> puts an object in them).</summary>
[Flags]
public enum UiLayer
{
    None = 0,
    Hud = 1 << 0,
    Crosshair = 1 << 1,
    HudMarkers = 1 << 2,
    Notifications = 1 << 3,
    Windows = 1 << 4,
}
