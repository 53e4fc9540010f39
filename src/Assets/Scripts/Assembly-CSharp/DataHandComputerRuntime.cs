/*
 * Data component tracking which hand computer apps are active at runtime.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataHandComputerRuntime : DataComponent
{
    public List<ComputerAppItem> ActiveApps = new List<ComputerAppItem>();
}
