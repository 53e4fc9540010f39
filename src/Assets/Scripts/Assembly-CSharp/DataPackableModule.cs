/*
 * Packable data extended with an integer group mask for modules.
 */
using UnityEngine;

public class DataPackableModule : DataPackable
{
    public int GroupMask;
}
