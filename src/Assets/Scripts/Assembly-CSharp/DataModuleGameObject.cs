/*
 * Saved module object: item, variant and grid placement; ShouldSave is always true.
 */
using Newtonsoft.Json;
using UnityEngine;

public class DataModuleGameObject : DataGameObject
{
    public override bool ShouldSave => true;

    public ItemDefinition Module;

    [JsonSkipDefaultValue]
    public string ModuleVariant;

    public GridPlacement Placement;
}
