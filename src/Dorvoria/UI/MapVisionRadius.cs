/*
 * Sizes and scales a darkening overlay image so that its visible circle follows a reveal radius on
 * the map. OnEnable picks a radius source based on the mode and caches the two rect transforms.
 * Update then reads the radius every frame, turns it into a uvRect centred on the texture, and
 * makes the overlay's scale and size follow the map's. When no radius source was found, Update
 * leaves the overlay as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapVisionRadius : MonoBehaviour
{
    public enum Mode
    {
        Player,
        Drillship,
        Radar
    }

    [NotNull]
    [SerializeField]
    [Tooltip("The container that contains all the map markers")]
    private MapUi m_mapUi;
    [NotNull]
    [SerializeField]
    [Tooltip("Vision overlay image, makes areas which are not visible darker")]
    private RawImage m_vision;
    [SerializeField]
    [Tooltip("Reduces or enlarges vision circle")]
    private float m_visionSizeMultiplier = 0.9f;

    [SerializeField]
    private Mode m_mode;

    /// <summary>
    /// The overlay's sizeDelta is this many times the map's, and the same factor goes into the uv
    /// size, so the circle's texture scale stays tied to the map.
    /// </summary>
    private const float m_scaleVsMap = 2.5f;

    private System.Func<float> m_radius;
    private RectTransform m_mapTransform;
    private RectTransform m_visionTransform;

    private void OnEnable()
    {
        // Resolved only once per enable. If the needed component is missing at that moment,
        // m_radius stays null and the overlay stops updating until the object is enabled again.
        m_radius = GetRadiusFunc();
        m_mapTransform = m_mapUi.transform as RectTransform;
        m_visionTransform = m_vision.transform as RectTransform;
    }

    private void Update()
    {
        if(m_radius != null && m_mapTransform != null)
        {
            float scale = m_radius() * m_visionSizeMultiplier;
            // A larger radius gives a smaller uv extent, which stretches the circle larger.
            // Example: MapSize 100, radius 50, multiplier 0.9 gives scale 45 and rawSize = 100 *
            // 2.5 / 45 ≈ 5.56.
            float rawSize = m_mapUi.MapSize * m_scaleVsMap / scale;
            Vector2 visionSize = new Vector2(rawSize, rawSize);
            // Centres the uv rect on (0.5, 0.5). With size 5.56 the rect starts at 0.5 - 2.78 =
            // -2.28 on both axes.
            m_vision.uvRect = new Rect( -visionSize/2f + Vector2.one * 0.5f, visionSize);
            if(m_visionTransform != null)
            {
                // apparently it ruins the layout as it is not actual canvas scale
                // rather lossy global scale of that element
                Vector3 canvasScale = Vector3.Scale(m_visionTransform.lossyScale, m_visionTransform.localScale.Rcp());

                // but scaling from root should help to obtain normal scale
                m_visionTransform.localScale = Vector3.Scale(m_mapTransform.lossyScale, canvasScale.Rcp());

                // Reapplied every frame, so the overlay follows any change to the map's size.
                m_visionTransform.sizeDelta = m_mapTransform.sizeDelta * m_scaleVsMap;
            }
        }
    }

    /// <summary>
    /// Each returned closure holds the component, so later calls read its current radius. An
    /// unknown mode value falls through default to Player. Null is returned when the component
    /// can't be found.
    /// </summary>
    private System.Func<float> GetRadiusFunc()
    {
        switch(m_mode)
        {
            default:
            case Mode.Player:
                if (!Player.Local.TryGetComponentSafe(out SurfaceMapReveal surf))
                    return null;
                return () => surf.Radius;
            case Mode.Drillship:
                if (!Player.Local.TryGetComponentSafe(out UndergroundMapReveal under))
                    return null;
                return () => under.Radius;
            case Mode.Radar:
                if (!Player.Local.AsCrew().PrimaryDrillship.TryGetComponentSafe(out TrainUpgrades upgrades))
                    return null;
                return () => upgrades.Radar;
        }
    }
}
