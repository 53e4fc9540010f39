/*
 * Data component storing helper drone manufacturing progress as a float.
 */
using System;
using UnityEngine;

public class DataHelperDroneManufacturing : DataComponent
{
    public float Progress;
}
