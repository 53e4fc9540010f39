/*
 * Data component listing item definitions in toolbar slots, initially empty.
 */
using UnityEngine;

public class DataToolbarConfig : DataComponent
{
    public ItemDefinition[] Slots = EmptyArray<ItemDefinition>.Value;
}
