/*
 * Data component storing a stun's duration as a float.
 */
using UnityEngine;

public class DataStun : DataComponent
{
    public float StunDuration;
}
