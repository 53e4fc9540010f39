/*
 * Data component holding the list of module objects in a grid container.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataGridContainer : DataComponent
{
    public List<DataModuleGameObject> Modules = new List<DataModuleGameObject>();
}
