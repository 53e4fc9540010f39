/*
 * Reweights cog drillship crews when the bundle initializes. For each listed crew definition, a
 * clone of its group array and a setter are passed to ContentPatch.PushValue. Each group then gets
 * its own copy of its prefab array. Every CrewWeight is applied to every group, choosing the value
 * by the group's type. Finally, each group's weights are normalized and its total weight is
 * recalculated.
 */
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Cog drillship crew modifier", fileName = "CogDrillshipCrewModifier")]
public class CogDrillshipCrewModifier : BundleInitAsset {
    [System.Serializable]
    public struct CrewWeight {
        [Tooltip("Crew member prefab")]
        public GameObject CrewPrefab;
        [Tooltip("Weight of crew prefab in attack group\r\n" +
                 " - zero to disable\r\n" +
                 " - negative value to keep original")]
        public float AttackGroupWeight;
        [Tooltip("Weight of crew prefab in defense group\r\n" +
                 " - zero to disable\r\n" +
                 " - negative value to keep original")]
        public float DefenseGroupWeight;
        [Tooltip("Weight of crew prefab in work group\r\n" +
                 " - zero to disable\r\n" +
                 " - negative value to keep original")]
        public float WorkGroupWeight;
    }

    [Tooltip("Crew definitions to modify")]
    public CrewDefinition[] CrewDefinitions = EmptyArray<CrewDefinition>.Value;
    [Tooltip("Crew member weight overrides, new crew members are supported")]
    public CrewWeight[] CrewWeights = EmptyArray<CrewWeight>.Value;

    public override void Init() {
        foreach (var def in CrewDefinitions) {
            ContentPatch.PushValue(def.Groups.CloneArray(), v => def.Groups = v);
            for (int i = 0; i < def.Groups.Length; i++) {
                // Each group gets its own prefab array before any weight is written into it or any
                // entry is appended to it.
                def.Groups[i].Prefabs = def.Groups[i].Prefabs.CloneArray();
            }

            // If the same prefab appears in several entries, the later entry wins, because each
            // pass overwrites the weight.
            foreach (var weights in CrewWeights) {
                for (int i = 0; i < def.Groups.Length; i++) {
                    SetWeight(ref def.Groups[i], weights.CrewPrefab, GetWeight(weights, def.Groups[i].GroupType));
                }
            }

            for (int i = 0; i < def.Groups.Length; i++) {
                ref var group = ref def.Groups[i];
                float sum = group.Prefabs.Select(p => p.Weight).Sum();
                // For example, weights 2 and 6 sum to 8 and become 0.25 and 0.75. A sum at or
                // below the threshold, such as when every weight is zero, leaves the weights as
                // they are.
                if (sum > 0.00001f) {
                    for (int j = 0; j < group.Prefabs.Length; j++) {
                        group.Prefabs[j].Weight /= sum;
                    }
                }
                group.TotalWeight = group.CalculateTotalWeight();
            }
        }
    }

    private static float GetWeight(CrewWeight weights, CrewGroupType type) {
        switch (type) {
            case AttackCogGroup _:
                return weights.AttackGroupWeight;
            case DefenseCogGroup _:
                return weights.DefenseGroupWeight;
            case WorkCogGroup _:
                return weights.WorkGroupWeight;
        }

        // Any other group type uses weight 1, so the prefab is set to 1 there or added with weight
        // 1.
        return 1.0f;
    }

    private static void SetWeight(ref CrewGroupDefinition group, GameObject crewPrefab, float weight) {
        // A negative weight keeps the group unchanged: nothing is overwritten or added.
        if (weight < 0.0f) {
            return;
        }

        for (int i = 0; i < group.Prefabs.Length; i++) {
            // Only the first entry that matches the prefab is updated.
            if (group.Prefabs[i].AgentPrefab.gameObject == crewPrefab) {
                group.Prefabs[i].Weight = weight;
                return;
            }
        }

        // A prefab not already in the group is appended only if it has an Agent component, even
        // when its weight is zero.
        if (crewPrefab.TryGetComponent(out Agent agent)) {
            group.Prefabs = group.Prefabs.Append(new CrewGroupDefinition.AgentEntry() {
                                AgentPrefab = agent,
                                Weight = weight
                            });
        }
    }
}
