/*
 * Data component holding a reference to a patrol path object.
 */
using UnityEngine;

public class DataPatrolPath : DataComponent
{
    public ObjectReference PatrolPath;
}
