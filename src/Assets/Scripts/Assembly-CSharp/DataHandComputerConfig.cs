/*
 * Data component listing the app items in a hand computer's slots, initially empty.
 */
using UnityEngine;

public class DataHandComputerConfig : DataComponent
{
    public ComputerAppItem[] Slots = EmptyArray<ComputerAppItem>.Value;
}
