using System;
using UnityEngine;

/// <summary>Loot of a container: a random number of weighted item sets.</summary>
[CreateAssetMenu(menuName = "Items/Loot")]
public class LootDefinition : ScriptableObject
{
    [Serializable]
    public struct Entry
    {
        public ItemSet ItemSet;
        public float Weight;
    }

    public int MinSetCount = 1;
    public int MaxSetCount = 1;
    [Tooltip("A set can be chosen more than once")] public bool RepeatSets;
    [Tooltip("Only one random item of each chosen set is spawned")] public bool SingleItemPerSet;
    public Entry[] ItemSets = EmptyArray<Entry>.Value;
}

/// <summary>Items spawned together, each in a random amount.</summary>
[CreateAssetMenu(menuName = "Items/Item Set")]
public class ItemSet : ScriptableObject
{
    [Serializable]
    public struct Entry
    {
        public ItemDefinition Item;
        public int MinAmount;
        public int MaxAmount;
    }

    public Entry[] Items = EmptyArray<Entry>.Value;
}
