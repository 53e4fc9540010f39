using UnityEngine;

/// <summary>A prefab object together with the save data being made for an instance of it.</summary>
public struct DataObjectPair
{
    public GameObject Object;
    public DataGameObject Data;

    public DataObjectPair(GameObject obj, DataGameObject data)
    {
        Object = obj;
        Data = data;
    }
}
