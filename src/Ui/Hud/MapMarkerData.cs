/*
 * Value snapshot of one map marker: position, island level, icon, tooltip, size and a flag set
 * whose members are exposed as boolean properties.
 */
using UnityEngine;

public struct MapMarkerData
{
    public Vector3 Position;
    public int IslandLevel;
    public Sprite Icon;
    public string Tooltip;
    public Vector2 SizeOverride;
    public MapMarkerFlags Flags;

    public bool Surface => Flags.HasFlag(MapMarkerFlags.Surface);
    public bool VisibleInShroud => Flags.HasFlag(MapMarkerFlags.VisibleInShroud);
    public bool MapLevelPanel => Flags.HasFlag(MapMarkerFlags.MapLevelPanel);
    public bool VisibleOffscreen => Flags.HasFlag(MapMarkerFlags.VisibleOffscreen);

    /// <summary>
    /// Builds the flags from three booleans; VisibleInShroud, MapLevelPanel and VisibleOffscreen
    /// always stay clear through this constructor.
    /// </summary>
    public MapMarkerData(Vector3 position, int islandLevel, Sprite icon, string tooltip, Vector2 sizeOverride, bool surface, bool essential = false, bool fadeLabel = false) : this(position, islandLevel, icon, tooltip, sizeOverride, GetFlags(surface, essential, fadeLabel)) { }

    public MapMarkerData(Vector3 position, int islandLevel, Sprite icon, string tooltip, Vector2 sizeOverride, MapMarkerFlags flags)
    {
        Position = position;
        IslandLevel = islandLevel;
        Icon = icon;
        Tooltip = tooltip;
        SizeOverride = sizeOverride;
        Flags = flags;
    }

    /// <summary>
    /// Both the island level and the surface flag must agree, so a level 2 marker without Surface
    /// does not match a query for level 2 with surface true.
    /// </summary>
    public bool IsOnLevel(int islandLevel, bool surface) => Surface == surface && IslandLevel == islandLevel;

    private static MapMarkerFlags GetFlags(bool surface, bool essential, bool fadeLabel) =>
        MapMarkerFlags.None
        | (surface ? MapMarkerFlags.Surface : 0)
        | (essential ? MapMarkerFlags.Essential : 0)
        | (fadeLabel ? MapMarkerFlags.FadeLabel : 0);
}
