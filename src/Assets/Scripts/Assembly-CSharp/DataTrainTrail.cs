/*
 * Data component for a train trail: its parent reference and age.
 */
using UnityEngine;

public class DataTrainTrail : DataComponent
{
    public ObjectReference Parent;

    public float Age;
}
