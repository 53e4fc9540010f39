using UnityEngine;

/// <summary>Group of drillship modules controlled together (<see cref="ModuleController"/>, <see cref="TrainModuleGroup"/>).</summary>
[CreateAssetMenu(menuName = "Game/Module category")]
public class ModuleCategory : ScriptableObject
{
    [Tooltip("Module items of the category, in the order in which they are deployed")]
    public ItemDefinition[] Modules = EmptyArray<ItemDefinition>.Value;
}
