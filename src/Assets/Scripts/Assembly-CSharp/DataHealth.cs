/*
 * Data component storing health as a float, starting at 1 for a new instance.
 */
using Newtonsoft.Json;
using UnityEngine;

public class DataHealth : DataComponent
{
    public float HealthLevel = 1f;
}
