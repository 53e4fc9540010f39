/*
 * Common base for map markers. Serialized settings supply the icon, tooltip, size override and
 * visibility options, and each subclass only reports where the marker sits through GetPlacement.
 * Enabling the component registers it with TrackingHandler<IMapMarker> and disabling it removes
 * it, so only enabled markers are tracked. Data builds a new MapMarkerData snapshot on every read
 * and folds the boolean options into a flag set.
 */
using UnityEngine;

public abstract class MapMarkerBase : LocalizedBehaviour, IMapMarker
{
    [SerializeField] private bool m_surface = true;
    [SerializeField, LocalizedStringFormat(LocalizedStringFormatAttribute.DefaultArgsRule.Name)] private LocalizedString m_tooltip = LocalizedString.Null;
    [SerializeField] private Vector2 m_sizeOverride = Vector2.zero;
    [SerializeField] private bool m_visibleInShroud = false;
    [SerializeField] private bool m_visibleInLevelPanel = false;
    [SerializeField] private bool m_visibleWhenOffscreen;
    [SerializeField, NotNull] private Sprite m_icon;

    protected abstract void GetPlacement(out Vector3 position, out int islandLevel);

    public MapMarkerData Data
    {
        get
        {
            GetPlacement(out Vector3 position, out int islandLevel);
            // The tooltip text and the placement are read at each access, not stored.
            return new MapMarkerData(position, islandLevel, m_icon, m_tooltip.Text, m_sizeOverride, Flags);
        }
    }

    public MapMarkerFlags Flags
    {
        get
        {
            // Each SetFlags call sets or clears one flag from its boolean; Essential and
            // FadeLabel, which MapMarkerData can carry, are never set here.
            MapMarkerFlags flags = MapMarkerFlags.None
            .SetFlags(MapMarkerFlags.Surface, m_surface)
            .SetFlags(MapMarkerFlags.VisibleInShroud, m_visibleInShroud)
            .SetFlags(MapMarkerFlags.MapLevelPanel, m_visibleInLevelPanel)
            .SetFlags(MapMarkerFlags.VisibleOffscreen, m_visibleWhenOffscreen);
            return flags;
        }
    }

    public bool Surface
    {
        get => m_surface;
        set => m_surface = value;
    }

    public Sprite Icon
    {
        get => m_icon;
        set => m_icon = value;
    }

    /// <summary>
    /// Returns the LocalizedString through its conversion to string.
    /// </summary>
    public string Tooltip => m_tooltip;

    public LocalizedString TooltipLocalization
    {
        get => m_tooltip;
        set => m_tooltip = value;
    }

    public Vector2 SizeOverride
    {
        get => m_sizeOverride;
        set => m_sizeOverride = value;
    }

    protected virtual void OnEnable()
    {
        TrackingHandler<IMapMarker>.AddInstance(this);
    }

    protected virtual void OnDisable()
    {
        TrackingHandler<IMapMarker>.RemoveInstance(this);
    }

    protected override void Localize(LocalizationProcessor handler)
    {
        // The ref lets the localization pass replace the tooltip in place.
        handler.Process(ref m_tooltip);
    }
}
