/*
 * Health data extended with a flag telling whether the drill is functional.
 */
using UnityEngine;

public class DataDrillHealth : DataHealth
{
    public bool IsFunctional;
}
