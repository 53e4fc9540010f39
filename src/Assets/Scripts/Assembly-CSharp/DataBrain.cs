/*
 * Data component holding named DynamicValue variables in a string-keyed dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataBrain : DataComponent
{
    public Dictionary<string, DynamicValue> Variables = new Dictionary<string, DynamicValue>();
}
