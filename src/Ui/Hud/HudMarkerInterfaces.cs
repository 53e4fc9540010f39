using System;
using UnityEngine;

/// <summary>Object shown on the HUD by a marker element (<see cref="HudMarkerLookup"/> keeps the markers by position).</summary>
public interface IHudMarker
{
    Component Owner { get; }
    HudMarkerElement UiElement { get; }
    Vector3 Position { get; }
    /// <summary>True when the position must be read again every frame.</summary>
    bool IsDynamic { get; }
    bool IsVisible(Vector3 source, out Vector3 position, out float priority);
}

/// <summary>Object shown on the map (markers register with TrackingHandler&lt;IMapMarker&gt;).</summary>
public interface IMapMarker
{
    MapMarkerData Data { get; }
}

/// <summary>Where markers of an object point, when not at its transform.</summary>
public interface IMarkerLocation
{
    Vector3 Location { get; }
}

[Flags]
public enum MapMarkerFlags
{
    None = 0,
    Surface = 1 << 0,
    Essential = 1 << 1,
    VisibleInShroud = 1 << 2,
    MapLevelPanel = 1 << 3,
    VisibleOffscreen = 1 << 4,
    FadeLabel = 1 << 5,
}
