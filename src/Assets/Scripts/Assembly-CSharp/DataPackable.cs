/*
 * Data component recording whether a packable object is open.
 */
using UnityEngine;

public class DataPackable : DataComponent
{
    public bool IsOpen;
}
