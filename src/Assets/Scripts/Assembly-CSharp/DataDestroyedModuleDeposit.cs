/*
 * Data component for a destroyed module's deposit: ore, yield and instantiated prefab data.
 */
using UnityEngine;

public class DataDestroyedModuleDeposit : DataComponent
{
    public ItemDefinition Ore;

    public float Yield;

    public DataInstantiatedPrefab Deposit;
}
