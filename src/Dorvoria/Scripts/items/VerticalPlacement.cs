using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>Position and upright orientation (a rotation about the vertical axis) where a drone lands or stands.</summary>
[Serializable]
public struct VerticalPlacement
{
    public Vector3 Position;
    /// <summary>Rotation about the world up axis, in degrees.</summary>
    public float Rotation;

    public VerticalPlacement(Vector3 position, float rotation)
    {
        Position = position;
        Rotation = rotation;
    }

    /// <summary>Placement facing the horizontal part of the direction.</summary>
    public VerticalPlacement(Vector3 position, Vector3 direction)
        : this(position, Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg)
    {
    }

    public VerticalPlacement(Transform transform) : this(transform.position, transform.eulerAngles.y)
    {
    }

    public Quaternion Orientation => Quaternion.Euler(0f, Rotation, 0f);

    public QTransform Transform => new QTransform(Position, Orientation);

    public static VerticalPlacement Look(Vector3 position, Vector3 direction) => new VerticalPlacement(position, direction);

    public static VerticalPlacement LookAt(Vector3 position, Vector3 target) => new VerticalPlacement(position, target - position);

    public void Serialize(NetworkWriter writer)
    {
        writer.WriteVector3(Position);
        writer.WriteFloat(Rotation);
    }

    public static VerticalPlacement Deserialize(NetworkReader reader) => new VerticalPlacement(reader.ReadVector3(), reader.ReadSingle());
}
