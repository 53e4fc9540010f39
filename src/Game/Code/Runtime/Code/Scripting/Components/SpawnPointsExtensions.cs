/*
 * Fills a SpawnPoints component by sampling a grid inside its child GridContainer. It keeps only
 * positions where an upright capsule clears every non-trigger child collider while standing near
 * at least one of them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class SpawnPointsExtensions
{
    public static void Clear(this SpawnPoints spawnPoints)
    {
        spawnPoints.LocalTransforms = EmptyArray<QTransform>.Value;
    }

    public static void GenerateForGrid(this SpawnPoints spawnPoints, float radius, float height)
    {
        var points = new List<QTransform>(32);
        GridContainer container = spawnPoints.GetComponentInChildren<GridContainer>();
        var colliders = spawnPoints.GetComponentsInChildren<Collider>()
            .Where(c => c.isTrigger == false).ToArray();

        // Every point shares one rotation: the container's up and forward, re-expressed in the
        // SpawnPoints' local space.
        Vector3 up = container.transform.TransformDirection(Vector3.up);
        Vector3 forward = container.transform.TransformDirection(Vector3.forward);
        var rotation = Quaternion.LookRotation(
            spawnPoints.transform.InverseTransformDirection(forward),
            spawnPoints.transform.InverseTransformDirection(up));

        // Sampling runs from the container's local origin to half its Size on each axis, stepping
        // one diameter on x and z and 3 units on y starting at 0.2; size.x 10 with radius 0.5
        // gives x = 0, 1, 2, 3, 4.
        Vector3 size = container.Size * 0.5f;
        
        for (float x = 0; x < size.x; x += radius * 2)
        {
            for (float y = 0.2f; y < size.y; y += 3)
            {
                for (float z = 0; z < size.z; z += radius * 2)
                {
                    Vector3 pos = container.transform.TransformPoint(x, y, z);
                    if (CanBePlaced(pos, up, radius, height, colliders))
                    {
                        // Points are stored relative to SpawnPoints, so they follow it when it
                        // moves.
                        var spawnPoint = new QTransform(spawnPoints.transform.InverseTransformPoint(pos), rotation);
                        points.Add(spawnPoint);
                    }
                }
            }
        }

        spawnPoints.LocalTransforms = points.ToArray();
    }

    public static bool CanBePlaced(Vector3 pos, Vector3 up, float radius, float height, Collider[] colliders)
    {
        // pos1 and pos2 are the centers of the capsule's bottom and top spheres along up.
        Vector3 pos1 = pos + up * radius;
        Vector3 pos2 = pos + up * (height - radius);
        bool freeAtCenter = false;
        
        // check for collision
        foreach (var c in colliders)
        {
            // Any collider that reaches into either sphere rejects the spot.
            if ((pos1 - c.ClosestPoint(pos1)).sqrMagnitude < radius * radius)
                return false;
            if ((pos2 - c.ClosestPoint(pos2)).sqrMagnitude < radius * radius)
                return false;

            // ClosestPoint returns the point itself when that point is inside a collider, so this
            // needs some collider within half a radius of the base, meaning ground underfoot; with
            // an empty array the result is false.
            freeAtCenter = freeAtCenter || (pos - c.ClosestPoint(pos)).sqrMagnitude < radius * radius * 0.25f;
        }
        
        return freeAtCenter;
    }
}
