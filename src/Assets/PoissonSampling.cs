/*
 * Scatters points over navmesh within a circle around a centre, keeping each pair at least a
 * minimum distance apart. Starting from the centre, it grows outward from an active list of spawn
 * points, testing random candidates against a coarse grid of already-accepted points. Each
 * candidate is dropped by a raycast onto the ground and snapped to the navmesh before being
 * tested. Results are offsets from the centre point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public static class PoissonSampling
{
    public const float HeightRayOffset = 10f;
    public const float RayLenght = 10f;

    public static List<Vector3> GeneratePoints(float minDistanceBetweenPoints, float radius, Vector3 middlePoint, int agentTypeId, int numSamplesBeforeRejection = 40, int maxAmountOFPoints = int.MaxValue)
    {
        Vector2 regSize = new Vector2(radius * 2, radius * 2);

        bool isCircle = true;

        // A cell whose diagonal equals the minimum distance can hold at most one point. Example:
        // distance 2 gives a cell of about 1.414, and radius 10 gives a 20-wide region, which is a
        // 15×15 grid.
        float cellSize = minDistanceBetweenPoints / Mathf.Sqrt(2);

        int[,] grid = new int[Mathf.CeilToInt(regSize.x / cellSize), Mathf.CeilToInt(regSize.y / cellSize)];

        List<Vector2> points = new List<Vector2>();

        List<Vector2> spawnPoints = new List<Vector2>();

        List<Vector3> returnPoints = new List<Vector3>();

        Vector2 centerIndex = regSize / 2;

        // The centre only seeds the search; it is never tested or returned as a point.
        spawnPoints.Add(centerIndex);

        while (spawnPoints.Count > 0 && points.Count < maxAmountOFPoints)
        {
            int spawnIndex = Random.Range(0, spawnPoints.Count);

            Vector2 spawnCenter = spawnPoints[spawnIndex];

            bool sampletionAccepted = false;

            float newPosHeight;

            for (int i = 0; i < numSamplesBeforeRejection; i++)
            {
                float angle = Random.value * Mathf.PI * 2;
                Vector2 dir = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)).normalized;

                // Candidates lie in a ring between one and two minimum distances from the spawn
                // point.
                Vector2 candidate = spawnCenter + dir * Random.Range(minDistanceBetweenPoints, 2 * minDistanceBetweenPoints);

                if (IsValid(candidate, regSize, cellSize, minDistanceBetweenPoints, middlePoint, agentTypeId, points, grid, isCircle, out newPosHeight))
                {
                    points.Add(candidate);
                    spawnPoints.Add(candidate);
                    // Stores Count, which is the index plus one, so 0 marks an empty cell; the
                    // cell comes from the unsnapped candidate.
                    grid[(int)(candidate.x / cellSize), (int)(candidate.y / cellSize)] = points.Count;
                    // Region coordinates are shifted back so x and z are offsets from the centre,
                    // and y is the navmesh height minus middlePoint.y.
                    returnPoints.Add(new Vector3(candidate.x - centerIndex.x, newPosHeight - middlePoint.y, candidate.y - centerIndex.y));
                    sampletionAccepted = true;
                    break;
                }
            }

            // A spawn point is retired after numSamplesBeforeRejection failed tries, which ends
            // the loop once every spawn point is exhausted.
            if (!sampletionAccepted) 
            {
                spawnPoints.RemoveAt(spawnIndex);
            }
        }

        if (returnPoints.Count == 0)
        {
            Debug.LogWarning("You've tried to generate points, but no valid point was found. Check if the center point is near navmesh.");
        }

        return returnPoints;
    }

    static bool IsValid(Vector2 candidate, Vector2 sampleRegionSize, float cellSize, float radius, Vector3 middlePoint, int agentTypeId, List<Vector2> points, int[,] grid, bool isCircle, out float newPointHeight)
    {
        newPointHeight = 0;

        Vector2 regCenter = sampleRegionSize / 2;

        // With isCircle set, only the circle test applies: && binds tighter than ||, so the
        // candidate must lie within radius of the region centre.
        if (candidate.x >= 0 && candidate.x < sampleRegionSize.x && candidate.y >= 0 && candidate.y < sampleRegionSize.y && !isCircle 
            || isCircle && Vector2.Distance(candidate, sampleRegionSize / 2) <= sampleRegionSize.x / 2)
        {
            // The ray starts 10 units above the centre height and runs 20 units down, so it finds
            // ground up to 10 units above or below.
            if (Physics.Raycast(new Vector3(middlePoint.x + candidate.x - regCenter.x, middlePoint.y + HeightRayOffset, middlePoint.z + candidate.y - regCenter.y), Vector3.down, out var hit, 20f))
            {
                if(NavMesh.SamplePosition(hit.point, out var navHit, 0.2f, new NavMeshQueryFilter() { agentTypeID = agentTypeId ,  areaMask = int.MaxValue}))
                {
                    candidate = new Vector2(navHit.position.x - middlePoint.x + regCenter.x, navHit.position.z - middlePoint.z + regCenter.y);
                    newPointHeight = navHit.position.y;

                    int cellX = (int)(candidate.x / cellSize);
                    int cellY = (int)(candidate.y / cellSize);
                    // Points closer than the minimum distance can be up to about 1.41 cells away,
                    // so a 5×5 block around the candidate's cell is checked.
                    int startX = Mathf.Max(0, cellX - 2);
                    int endX = Mathf.Min(cellX + 2, grid.GetLength(0) - 1);
                    int startY = Mathf.Max(0, cellY - 2);
                    int endY = Mathf.Min(cellY + 2, grid.GetLength(1) - 1);

                    for (int x = startX; x <= endX; x++)
                    {
                        for (int y = startY; y <= endY; y++)
                        {
                            int pointIndex = grid[x, y] - 1;
                            if (pointIndex != -1)
                            {
                                float sqrDst = (candidate - points[pointIndex]).sqrMagnitude;
                                // Here the parameter named radius holds the minimum distance
                                // between points.
                                if (sqrDst < radius * radius)
                                {
                                    return false;
                                }
                            }
                        }
                    }

                    return true;
                }
            }       
        }
        return false;
    }
}
