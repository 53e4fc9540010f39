/*
 * Data component for a helper drone: destination, whether one is set, state and owner module.
 */
using UnityEngine;

public class DataHelperDrone : DataComponent
{
    public VerticalPlacement Destination;

    public bool HasDestination;

    public int State;

    public ObjectReference OwnerModule;
}
