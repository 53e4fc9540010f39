/*
 * Data component storing a module state group index and a default flag.
 */
using UnityEngine;

public class DataModuleStateSaver : DataComponent
{
    public int Group;

    public bool IsDefault;
}
