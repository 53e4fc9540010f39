/*
 * Data component listing the module objects placed on a wagon.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataWagon : DataComponent
{
    public List<DataModuleGameObject> Modules = new List<DataModuleGameObject>();
}
