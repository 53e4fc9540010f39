/*
 * On the server and only while the train is below the surface, finds deposits near the train's
 * travel position and passes the train to each qualifying underground deposit's
 * HandleTargetReached. Attempts are throttled by a minimum interval, which restarts only after a
 * deposit was handled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class TrainUndergroundDepositMining : MonoBehaviour
{
    [SerializeField, NotNull] private Train m_train;
    [SerializeField] private float m_mineDistance = 10.0f;
    [SerializeField, Tooltip("Minimum interval between two mining attempts, in seconds")]
    private float m_mineAttemptInterval = 0.75f;

    private static List<DepositLocationLookup.Element> m_tmpResults = new List<DepositLocationLookup.Element>(4);

    /// <summary>
    /// Starting at the minimum value makes the first interval check pass.
    /// </summary>
    private double m_lastMineTime = double.MinValue;

    void Update() {
        if (!NetworkServer.active || m_train.IsOnSurface || Time.timeAsDouble <= m_lastMineTime + m_mineAttemptInterval) {
            return;
        }

        var trainWorldPos = m_train.TravelPosition;
        int trainLevel = m_train.TravelLevel;
        
        float mineDistanceSq = m_mineDistance * m_mineDistance;
        using (m_tmpResults.Temporary()) {
            // The lookup covers a square of half-width m_mineDistance; the loop narrows it to a
            // circle by comparing squared distances, e.g. a distance of 10 compares against 100.
            DepositLocationLookup.Instance.Get(trainWorldPos - Vector2.one * m_mineDistance, trainWorldPos + Vector2.one * m_mineDistance, m_tmpResults);

            foreach (var result in m_tmpResults) {
                if (!result.Deposit.ContainsOre || Vector2.SqrMagnitude(trainWorldPos - result.Position) >= mineDistanceSq ||
                    result.IslandLevel != trainLevel || !result.Deposit.isActiveAndEnabled) {
                    continue;
                }

                if (result.Deposit is DepositLocationUnderground underground) {
                    underground.HandleTargetReached(m_train);
                    // Set only on a hit, so frames without one keep retrying.
                    m_lastMineTime = Time.timeAsDouble;
                }
            }
        }
    }
}
