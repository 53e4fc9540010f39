/*
 * Converts between a container transform's space and half-unit grid cubes. Cube indices become
 * local points by multiplying by 0.5. Points become cube indices by dividing by 0.5 and clamping
 * into the grid. Raycast intersects a world ray with the grid's local bounds to find the first
 * cube it reaches.
 */
namespace Dorvoria
{
using System.Linq;
using UnityEngine.UIElements;
using UI = global::UI;

using System;
using UnityEditor;
using UnityEngine;

public static class GridUtils {
    public static Vector3 GetCubeOrigin(Transform transform, Vector3I cube) {
        return transform.TransformPoint(cube * 0.5f);
    }

    public static Vector3 GetCubeOriginLocal(Vector3I cube) {
        return cube * 0.5f;
    }

    public static Vector3I GetClosestCube(Transform transform, Vector3 worldPosition, Vector3I gridSize) {
        return GetClosestCubeLocal(transform.InverseTransformPoint(worldPosition), gridSize);
    }

    public static Vector3I GetClosestCubeLocal(Vector3 localPosition, Vector3I gridSize) {
        // Each axis is clamped to 0 through size minus one. Example: a local z of 5.0 in a grid 4
        // cubes deep divides to 10 and clamps to 3, and negative values clamp to 0.
        return Vector3I.Max(Vector3I.Min((Vector3I)(localPosition / 0.5f), gridSize - Vector3I.One), Vector3I.Zero);
    }

    public static bool Raycast(Transform transform, Vector3 worldPosition, Vector3 worldDirection,
                               Vector3I gridSize, out Vector3I cubePosition, out float distance) {
        Vector3 origin = transform.InverseTransformPoint(worldPosition);
        Vector3 direction = transform.InverseTransformDirection(worldDirection);

        Bounds bounds = new Bounds();
        // The bounds run from the local origin to the grid size times 0.5, the same half-unit
        // scale the cube conversions use.
        bounds.SetMinMax(Vector3.zero, gridSize * 0.5f);
        // An origin already inside the grid hits the cube it sits in, at distance zero.
        if (bounds.Contains(origin)) {
            cubePosition = GetClosestCubeLocal(origin, gridSize);
            distance = 0f;
            return true;
        }
        if (bounds.IntersectRay(new Ray(origin, direction), out distance)) {
            Vector3 correctedOrigin = origin + direction * distance;
            // The entry point is passed through the clamping conversion, so a hit on the far faces
            // still gives a valid cube index.
            cubePosition = GetClosestCubeLocal(correctedOrigin, gridSize);
            return true;
        }
        cubePosition = Vector3I.Zero;
        distance = 0f;
        return false;
    }
}

}
