using UnityEngine;

/// <summary>Terrain height helpers (terrains are placed by position only: no rotation or scale).</summary>
public static class TerrainExtensions
{
    /// <summary>Height of the surface above the terrain's origin at a terrain-local position (x, z).</summary>
    public static float GetLocalHeight(this TerrainData data, Vector3 localPosition)
    {
        Vector3 size = data.size;
        return data.GetInterpolatedHeight(localPosition.x / size.x, localPosition.z / size.z);
    }

    /// <summary>World height of the terrain surface under the world position.</summary>
    public static float GetWorldPosition(this TerrainCollider collider, Vector3 worldPosition)
    {
        Vector3 origin = collider.transform.position;
        return origin.y + collider.terrainData.GetLocalHeight(worldPosition - origin);
    }
}
