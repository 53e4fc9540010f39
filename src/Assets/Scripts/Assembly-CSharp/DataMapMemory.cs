/*
 * Data component storing map memory as layers, each a raw byte array.
 */
using UnityEngine;

public class DataMapMemory : DataComponent
{
    public struct LayerData
    {
        public byte[] Data;
    }

    public LayerData[] Data;
}
