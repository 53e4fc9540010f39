/*
 * Holds a serialized crew group setup: how many agents, which group type, and weighted prefab
 * entries. Editor validation requires at least one entry, a positive count, and a TotalWeight
 * equal to the summed entry weights. It offers a fix that recomputes TotalWeight. GetRandomPrefab
 * relies on that total being right.
 */
using System;
using Core;
using Core.Editor;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using static UnityEngine.Mathf;
using static Core.InspectorValidation;
using static CrewExtensions;
using static DevSettings;

[Serializable]
public struct CrewGroupDefinition
{
    [FormerlySerializedAs("MaxAgentCount")] public int AgentCount;
    [NotNull] public CrewGroupType GroupType;
    [ReadOnlyField] public float TotalWeight;
    public AgentEntry[] Prefabs;

    [Validate("There must be at least one agent entry in the Prefabs field")]
    private bool ValidatePrefabs => Prefabs.OrEmpty().Length != 0;

    [Validate("Agent count must be at least 1")]
    private bool ValidateAgentCount => AgentCount > 0;

    [Validate("Weights in the prefab entries must add up to TotalWeight")]
    private ValidationErrors ValidateTotalWeight()
    {
        if (ValidationAttributeContext.Current.ApplyFix)
        {
            TotalWeight = CalculateTotalWeight();
            return ValidationErrors.None;
        }
        // The tolerance absorbs float rounding in the sum.
        return Abs(TotalWeight - CalculateTotalWeight()) > .00001f ? ValidationErrors.DefaultErrorWithFix : ValidationErrors.None;
    }

    public Agent GetRandomPrefab()
    {
        // This is a weighted pick. With weights 1 and 3, TotalWeight 4 and a random 0.5, value is
        // 2. The running sum reaches 1 and then 4, so the second entry is chosen.
        float value = UnityEngine.Random.value * TotalWeight;
        float sum = 0;
        foreach (var agent in Prefabs)
        {
            sum += agent.Weight;
            if (sum >= value) return agent.AgentPrefab;
        }
        // This is reached only if the running sum never meets value, for example when TotalWeight
        // is larger than the real sum. With an empty Prefabs array the index here is -1 and
        // throws.
        return Prefabs[Prefabs.Length - 1].AgentPrefab;
    }

    public float CalculateTotalWeight()
    {
        float sum = 0;
        foreach (var agent in Prefabs)
            sum += agent.Weight;
        return sum;
    }

    [Serializable]
    public struct AgentEntry
    {
        [NotNull] public Agent AgentPrefab;
        public float Weight;
    }
}
