/*
 * Base producer data: active recipe, progress, queue size and pause flag.
 */
using System;
using UnityEngine;

public class DataProducer : DataComponent
{
    public Recipe ActiveRecipe;
    public float Progress;
    public int QueueSize;
    public bool IsPaused;
}
