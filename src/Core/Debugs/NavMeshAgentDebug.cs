/*
 * Collects navmesh path statistics. NavMeshMovementsStats follows one path request. PathStarted
 * stamps the start time and length and resets the frame count. UpdatePath refreshes the elapsed
 * milliseconds and counts one frame per call. PathStopped takes the final duration and folds the
 * result into the shared NavMeshGlobalStats.Stats totals. Subtracting two copies of those totals
 * gives what accrued between them.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;

public struct NavMeshGlobalStats
{
    /// <summary>
    /// PathStopped mutates this in place; copying it takes a snapshot that can be subtracted later.
    /// </summary>
    public static NavMeshGlobalStats Stats;

    public void AddPathStats(float length, int calculationDurationMs, bool wasSuccessful)
    {
        SuccessfulPaths += wasSuccessful ? 1 : 0;
        UnsuccessfulPaths += wasSuccessful ? 0 : 1;
        TotalCalculationDurationMs += calculationDurationMs;
        TotalPathLength += length;
    }

    public static NavMeshGlobalStats operator -(NavMeshGlobalStats left, NavMeshGlobalStats right)
    {
        return new NavMeshGlobalStats()
        {
            SuccessfulPaths = left.SuccessfulPaths - right.SuccessfulPaths,
            UnsuccessfulPaths = left.UnsuccessfulPaths - right.UnsuccessfulPaths,
            TotalCalculationDurationMs = left.TotalCalculationDurationMs - right.TotalCalculationDurationMs,
            TotalPathLength = left.TotalPathLength - right.TotalPathLength,
        };
    }

    public int SuccessfulPaths;
    public int UnsuccessfulPaths;
    public int TotalCalculationDurationMs;
    public double TotalPathLength;
}

public struct NavMeshMovementsStats
{
    TimeOffset m_destinationCalculationStart;

    public float PathLength { get; private set; }
    public int PathCalculationMs { get; private set; }
    public int PathCalculationFrames { get; private set; }
    public bool PathPending { get; private set; }

    public void PathStarted(float pathLength)
    {
        m_destinationCalculationStart = TimeOffset.Now;
        PathLength = pathLength;
        PathCalculationFrames = 0;
        // PathPending stays true until PathStopped; UpdatePath does not clear it.
        PathPending = true;
    }

    public void UpdatePath()
    {
        PathCalculationMs = (int)(TimeOffset.Now - m_destinationCalculationStart).Milliseconds;
        PathCalculationFrames++;
    }

    public void PathStopped(NavMeshPathStatus finalStatus)
    {
        PathCalculationMs = (int)(TimeOffset.Now - m_destinationCalculationStart).Milliseconds;
        // Only PathComplete counts as success; partial or invalid paths are added to
        // UnsuccessfulPaths.
        NavMeshGlobalStats.Stats.AddPathStats(PathLength, PathCalculationMs, finalStatus == NavMeshPathStatus.PathComplete);
        PathPending = false;
    }
}
