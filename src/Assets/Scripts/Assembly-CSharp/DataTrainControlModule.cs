/*
 * Data component storing the target selected at a train control module and a surface flag.
 */
using UnityEngine;

public class DataTrainControlModule : DataComponent
{
    public ObjectReference SelectedTarget;

    public bool SelectedTargetSurface;
}
