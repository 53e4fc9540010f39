using UnityEngine;

/// <summary>Position of a dynamic object as saves before 1.23.212 held it (now in <see cref="DataDynamicGameObject"/>).</summary>
public class DataTransform : DataComponent
{
    public Vector3 Position;
    public Quaternion Rotation = Quaternion.identity;
}
