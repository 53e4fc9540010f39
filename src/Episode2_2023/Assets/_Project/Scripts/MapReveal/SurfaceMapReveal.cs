using UnityEngine;

public class SurfaceMapReveal : MonoBehaviour
{
    [NotNull, SerializeField] private ZoneDetector m_detector;
    [SerializeField] private float m_radius = 100;
    [SerializeField] private float m_interiorRadius = 20;
    
    private MapMemory m_memory;
    
    public float Radius => m_radius;
    public MapMemory Memory => m_memory;

    public int CurrentIslandLevel => Island.Current.Levels.GetIslandLevel(m_detector.PrimaryZone);

    void OnEnable()
    {
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
    }

    void Update()
    {
        var level = CurrentIslandLevel;
        if (level >= 0)
        {
            m_memory.SetCircle(level, true, transform.position.GetXZ(), m_radius);
        }
        else if (m_detector.PrimaryZone != null && m_detector.PrimaryZone.LayerMask.Contains(Layers.InteriorZone))
        {
            // In case of player going into a wagon which moves (with it's floor) off the island (into water)
            // We just draw circle around this wagon with travel level
            var train = m_detector.PrimaryZone.gameObject.GetComponentInParent<Train>();
            m_memory.SetCircle(train != null ? train.TravelLevel : 0, true, transform.position.GetXZ(), m_interiorRadius);
        }
    }
}
