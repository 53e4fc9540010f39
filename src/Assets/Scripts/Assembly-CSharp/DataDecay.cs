/*
 * Data component storing decay progress as a single float.
 */
using UnityEngine;

public class DataDecay : DataComponent
{
    public float DecayProgress;
}
