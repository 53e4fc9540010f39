/*
 * While the boarded drillship belongs to a train, it marks a circle of m_radius around the train's
 * travel position on that train's travel level in the island's MapMemory each frame. The memory is
 * fetched again on each enable.
 */
using UnityEngine;

public class UndergroundMapReveal : MonoBehaviour
{
    [NotNull, SerializeField] private BoardedDrillship m_boardedDrillship;
    [SerializeField] private float m_radius = 100;

    private MapMemory m_memory;
    
    public float Radius => m_radius;
    public Train CurrentTrain => m_boardedDrillship.TrainWagons == null ? null : m_boardedDrillship.TrainWagons.Train;

    void OnEnable()
    {
        m_memory = Island.Current.TryGetComponentSafe<MapMemory>();
    }

    void Update()
    {
        var train = CurrentTrain;
        if (train != null)
        {
            m_memory.SetCircle(train.TravelLevel, false, train.TravelPosition, m_radius);
        }
    }
}
