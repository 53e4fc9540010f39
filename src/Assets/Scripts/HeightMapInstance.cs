/*
 * Holds one placed height map: its data plus a world position and rotation. SetData caches the
 * inverse rotation so each height query only needs one rotation.
 */
using UnityEngine;

public class HeightMapInstance
{
    HeightMapData m_data;
    public HeightMapData Data => m_data;

    Vector3 m_position;
    public Vector3 Position => m_position;

    Quaternion m_rotation;
    public Quaternion Rotation => m_rotation;
    Quaternion m_invRotation;

    public void SetData(HeightMapData data, Vector3 position, Quaternion rotation)
    {
        m_data = data;
        m_position = position;
        m_rotation = rotation;
        m_invRotation = Quaternion.Inverse(m_rotation);
    }

    /// <summary>
    /// Moves the point into the map's local frame. The containment test is three-dimensional, so a
    /// point above or below Bounds also fails. The result adds only Position.y to the sampled
    /// height.
    /// </summary>
    public bool TryGetHeight(Vector3 worldPosition, out float height)
    {
        var rel = m_invRotation * (worldPosition - Position);
        if (Data.Bounds.Contains(rel))
        {
            height = Data.GetHeight(rel.x, rel.z) + Position.y;
            return true;
        }
        height = 0f;
        return false;
    }
}
