/*
 * Player stat data, held both as stat-definition value pairs and as a string-keyed dictionary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataPlayerStats : DataComponent
{
    [Serializable]
    public struct StatValue
    {
        public PlayerStatDefinition Stat;
        public float Value;
    }

    public StatValue[] Values;
    public Dictionary<string, float> Stats;
}
