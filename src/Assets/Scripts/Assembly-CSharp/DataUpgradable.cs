/*
 * Data component storing upgrade progress as a single float.
 */
using System;
using UnityEngine;

public class DataUpgradable : DataComponent
{
    public float Progress;
}
