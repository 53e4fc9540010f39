/*
 * Each frame, counts production queues that belong to factory stations, are not empty, have an
 * active recipe, are running and have their inputs loaded. At five or more it completes the
 * control-stations achievement.
 */
using UnityEngine;

public class PlayerDrillshipAchievements : MonoBehaviour
{
    private TrainProduction m_production;
    
    private void Awake()
    {
        // Looked up once; without a TrainProduction parent, Update does nothing.
        m_production = GetComponentInParent<TrainProduction>();
    }

    private void Update()
    {
        if (m_production != null)
        {
            var counter = 0;
            foreach (var obj in m_production.ProductionQueues)
            {
                if (obj.QueueSize != 0 && obj.TryCast(out FactoryStation station) &&
                    station.ActiveRecipe != null && station.IsRunning && station.InputsLoaded)
                {
                    counter++;
                }
            }

            if (counter >= 5)
            {
                Achievements.ControlStationsRunning5.SetCompleted();
            }
        }
    }
}
