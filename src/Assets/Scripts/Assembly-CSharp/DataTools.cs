/*
 * Data component storing the currently active tool definition.
 */
using UnityEngine;

public class DataTools : DataComponent
{
    public ToolItemDefinition ActiveTool;
}
