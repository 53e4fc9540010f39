/*
 * Data component saving a player's position and rotation.
 */
using UnityEngine;

public class DataPlayerController : DataComponent
{
    public Vector3 Position;

    public Quaternion Rotation;
}
