/*
 * Data component holding a crane's integer State and its list of module objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataCaveCrane : DataComponent
{
    public int State;
    public List<DataModuleGameObject> Modules = new();
}
