/*
 * Caches the parent TrainWagons and TrainRuntime in Awake for other code to read; either stays
 * null when no parent has one.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DrillshipScreen : MonoBehaviour
{
    private TrainRuntime? m_runtime;
    private TrainWagons? m_drillship;

    public TrainWagons? Drillship => m_drillship;
    public TrainRuntime? Runtime => m_runtime;

    private void Awake()
    {
        gameObject.TryGetComponentInParent(out m_drillship);
        m_runtime = gameObject.GetComponentInParent<TrainRuntime>();
    }
}
