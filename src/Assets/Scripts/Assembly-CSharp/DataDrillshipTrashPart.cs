/*
 * Data component linking a drillship trash part to its landing site.
 */
using UnityEngine;

public class DataDrillshipTrashPart : DataComponent
{
    public ObjectReference LandingSite;
}
