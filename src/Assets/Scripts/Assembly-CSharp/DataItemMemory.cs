/*
 * Data component listing the item definitions that are already known.
 */
using UnityEngine;

public class DataItemMemory : DataComponent
{
    public ItemDefinition[] KnownItems;
}
