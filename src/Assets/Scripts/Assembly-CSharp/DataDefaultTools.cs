/*
 * Data component listing the ToolItemDefinition assets used as default tools.
 */
using UnityEngine;

public class DataDefaultTools : DataComponent
{
    public ToolItemDefinition[] DefaultTools;
}
