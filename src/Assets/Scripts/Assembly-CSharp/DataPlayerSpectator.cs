/*
 * Data component saving a spectating player's position and rotation.
 */
using UnityEngine;

public class DataPlayerSpectator : DataComponent
{
    public Vector3 Position;

    public Quaternion Rotation;
}
