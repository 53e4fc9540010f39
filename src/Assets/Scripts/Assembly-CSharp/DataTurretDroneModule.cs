/*
 * Data component with a preload stack count override that defaults to -1.
 */
using UnityEngine;

public class DataTurretDroneModule : DataComponent
{
    public int PreloadStackCountOverride = -1;
}
