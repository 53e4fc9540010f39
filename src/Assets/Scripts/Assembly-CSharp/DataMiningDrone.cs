/*
 * Data component holding the deposit reference of a mining drone.
 */
using UnityEngine;

public class DataMiningDrone : DataComponent
{
    public ObjectReference Deposit;
}
