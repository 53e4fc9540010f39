/*
 * A crew definition: its weighted groups and the type of agent spawned.
 */
using UnityEngine;

public class CrewDefinition : Definition
{
    [ElementName("Crew Group")] public CrewGroupDefinition[] Groups = EmptyArray<CrewGroupDefinition>.Value;
    [NotNull, Tooltip("Type of the spawned agent")] public SpawnType SpawnType;

    /// <summary>
    /// OnValidate recomputes each group's cached total weight whenever the asset is edited.
    /// </summary>
    private void OnValidate()
    {
        for (int groupIt = 0; groupIt < Groups.Length; groupIt++)
        {
            Groups[groupIt].TotalWeight = Groups[groupIt].CalculateTotalWeight();
        }
    }
}
