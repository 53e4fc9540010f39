/*
 * Data component storing an ore deposit location's ore definition and yield.
 */
using UnityEngine;

public class DataOreDepositLocation : DataComponent
{
    public ItemDefinition Ore;

    public float Yield;
}
