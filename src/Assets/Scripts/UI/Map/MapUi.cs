/*
 * Converts between world XZ positions and map-space coordinates and picks the map texture for the
 * current island level and surface view. Scale is half the map rect's size divided by
 * m_mapSizeMeters: a 1600-unit-wide rect with 1600 meters gives 0.5 map units per meter. Each
 * frame Update asks for a new texture. The drillship's upgrade version is cached, so the material
 * texture is rebuilt only when that version changes, or after a level or surface change resets it
 * to -1.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapUi : MonoBehaviour
{
    [SerializeField]
    private float m_mapSizeMeters = 1600;

    [NotNull, SerializeField]
    private RectTransform m_map;

    [NotNull, SerializeField]
    private StreamingImage m_mapImage;

    private BoardedDrillship m_boardedDrillship;
    private TrainCrewMember m_crewMember;
    private Team m_boardedTeam;
    private TrainUpgrades m_upgrades;

    private IslandLevelMapImages m_mapImages;

    private int m_upgradesVersion = -1;
    private int m_islandLevel;
    private bool m_surface = true;

    public BoardedDrillship BoardedDrillship => m_boardedDrillship;

    public RectTransform Map => m_map;

    public float MapSize => m_mapSizeMeters;

    public Vector2 Scale => m_map.sizeDelta * 0.5f / m_mapSizeMeters;

    public Vector2 TravelPosition
    {
        get
        {
            // A player aboard a train reports the train's travel position; otherwise the player's
            // own XZ position is used.
            if (UnityObjectExtensions.TryCacheComponent(Player.Local, ref m_boardedDrillship) && m_boardedDrillship.TrainWagons != null)
            {
                return m_boardedDrillship.TrainWagons.Train.TravelPosition;
            }
            return Player.Local.transform.position.GetXZ();
        }
    }

    [Display]
    public int IslandLevel
    {
        get
        {
            return m_islandLevel;
        }
        set
        {
            // Clamped value is important so players don't accidentally go underground.
            m_islandLevel = Mathf.Clamp(value, 0, Island.Current.Levels.Levels.Count - 1);
            // Resetting the cached version forces the texture to be rebuilt on the next Update.
            m_upgradesVersion = -1;
        }
    }

    [Display]
    public bool Surface
    {
        get => m_surface;
        set
        {
            m_surface = value;
            m_upgradesVersion = -1;
        }
    }

    private void OnEnable()
    {
        ResetPosition();
    }

    private void Update()
    {
        if (TryGetNewMapImage(out Texture2D image))
        {
            m_mapImage.texture = image;
        }
    }

    public void SetLevel(int level, bool surface)
    {
        // The field is set directly so that only the IslandLevel setter resets the version, after
        // clamping the level.
        m_surface = surface;
        IslandLevel = level;
    }

    public void ResetPosition()
    {
        Map.anchoredPosition = -WorldToMapSpace(TravelPosition) * Map.localScale.GetXY();
    }

    public Vector2 WorldToMapSpace(Vector3 worldPosition)
    {
        return WorldToMapSpace(worldPosition.GetXZ());
    }

    public Vector2 ScreenToWorldSpace(Vector2 screenPosition)
    {
        return MapToWorldSpace(transform.InverseTransformPoint(screenPosition.x, screenPosition.y, 0));
    }

    private Vector2 WorldToMapSpace(Vector2 worldPosition)
    {
        return worldPosition * Scale;
    }

    private Vector2 MapToWorldSpace(Vector2 mapPosition)
    {
        return mapPosition / Scale;
    }

    private bool TryGetNewMapImage(out Texture2D image)
    {
        // With no images component on this level, a null texture is returned as new, so the map
        // image is cleared.
        if (!UnityObjectExtensions.TryCacheComponent(Island.Current.Levels.Levels[m_islandLevel], ref m_mapImages))
        {
            image = null;
            return true;
        }

        if (!UnityObjectExtensions.TryCacheComponent(Player.Local, ref m_boardedDrillship) || !UnityObjectExtensions.TryCacheComponent(Player.Local, ref m_crewMember))
        {
            image = m_mapImages.GetDefaultTexture(m_surface);
            return true;
        }

        GameObject drillship = m_boardedDrillship.TrainWagons.GetGameObject();
        // If the boarded train has no team or is hostile to the crew member's team, the crew
        // member's primary drillship supplies the upgrades instead.
        if (!UnityObjectExtensions.TryCacheComponentSafe(m_boardedDrillship.TrainWagons, ref m_boardedTeam) || TeamRelations.IsEnemyOf(m_crewMember.Team, (TeamId)m_boardedTeam))
        {
            drillship = m_crewMember.PrimaryDrillship.GetGameObject();
        }

        ArrayReader<CellMaterial> materials = EmptyArray<CellMaterial>.Value;
        if (!UnityObjectExtensions.TryCacheComponentSafe(drillship, ref m_upgrades))
        {
            image = m_mapImages.GetDefaultTexture(m_surface);
            return true;
        }

        // An unchanged version returns false, so Update keeps the texture it already shows.
        if (m_upgrades.Version == m_upgradesVersion)
        {
            image = null;
            return false;
        }

        if (m_upgrades.Drill != null)
        {
            materials = m_upgrades.Drill.Materials;
        }

        image = m_mapImages.GetTexture(m_surface, materials);
        m_upgradesVersion = m_upgrades.Version;
        return true;
    }
}
