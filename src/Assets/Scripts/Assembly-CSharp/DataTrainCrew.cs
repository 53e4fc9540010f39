/*
 * Data component for a train's crew: owner, team id byte and crew references.
 */
using UnityEngine;

public class DataTrainCrew : DataComponent
{
    public ObjectReference Owner;

    public byte TeamId;

    public ObjectReference[] Crew = EmptyArray<ObjectReference>.Value;
}
