using System;

public partial class DrillshipSpawner
{
    /// <summary>
    /// Picks a drillship by weight (random in 0..1) among those with the fewest instances in the spawner's group,
    /// so the group spawns different drillships.
    /// </summary>
    int GetPrefabIndex(float random)
    {
        Span<int> counts = stackalloc int[Drillships.Length];
        if (Group != null)
        {
            foreach (var spawner in Group.Spawners)
                AddDrillshipCounts(counts, spawner);
        }
        else
        {
            AddDrillshipCounts(counts, this);
        }

        int minCount = int.MaxValue;
        float totalWeight = 0;
        foreach (int count in counts)
            minCount = Math.Min(minCount, count);
        for (int i = 0; i < counts.Length; i++)
            if (counts[i] == minCount) totalWeight += Drillships[i].Weight;

        float value = random * totalWeight;
        int result = 0;
        for (int i = 0; i < counts.Length; i++)
        {
            if (counts[i] != minCount) continue;
            result = i;
            value -= Drillships[i].Weight;
            if (value < 0) break;
        }
        return result;
    }
}
