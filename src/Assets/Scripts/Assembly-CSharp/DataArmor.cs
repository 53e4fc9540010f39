/*
 * Data component pairing an ArmorDefinition with a float Level value.
 */
using UnityEngine;

public class DataArmor : DataComponent
{
    public ArmorDefinition Definition;

    public float Level;
}
