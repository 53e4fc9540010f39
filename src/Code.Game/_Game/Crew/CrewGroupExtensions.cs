/*
 * Works on crew groups: computing the target size, counting how many reinforcements a group needs,
 * and spawning agents into its list. Both spawn paths append to the group's agent list and take
 * the newly appended tail as a span. They pass that span to the group type's InitializeAgents and
 * return it.
 */
using System;
using System.Runtime.CompilerServices;
using Core;
using Core.Editor;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;
using static Core.ArrayExtensions;

public static class CrewGroupExtensions
{
    /// <summary>
    /// The player count comes from global settings, not from the context.
    /// </summary>
    public static int CalculateGroupSize(this in CrewGroupDefinition definition, CrewContext context) =>
        definition.GroupType.CalculateGroupSize(definition.AgentCount, GameSettingsExtensions.PlayerCount, context);

    public static int PrepareReinforcements(this CrewGroup group, CrewContext context, int availableAgentCount)
    {
        if (availableAgentCount <= 0)
            return 0;
        ref var groupList = ref group.AgentList;
        // Dead members are dropped first, so they don't count toward the current size.
        groupList.RemoveDead();
        // The result is the target size minus living members, capped by the supply. Target 6, 4
        // alive and 5 available gives 2. With 8 alive the result is negative.
        int reinforcement = Math.Min(group.Definition.CalculateGroupSize(context) - groupList.Count, availableAgentCount);
        return reinforcement;
    }

    public static ReadOnlySpan<Agent> SpawnAgents(this CrewGroup group, AgentSpawnerSystem spawner, SpawnType agentSpawnType, CrewContext context, int count)
    {
        ref var list = ref group.AgentList;
        ref var groupDefinition = ref group.Definition;
        
        // Ensure additional space
        list.EnsureSpace(count);
        
        // Spawn and store new agents
        int spawnedCount = 0;
        // The loop stops at the first failed spawn, so fewer than count agents may be added.
        for (int i = 0; i < count; i++)
        {
            // Get random prefab according to each agent-entry's weight
            var prefab = groupDefinition.GetRandomPrefab();
            // Try to spawn agent
            if (!spawner.TrySpawn(prefab, agentSpawnType, out var agent))
                break;
            // Add to agent list
            list.Add(agent);
            spawnedCount++;
        }
        
        // Get spawned agents
        var span = list.AsSpan();
        // Only agents added by this call sit at the end of the list, so the last spawnedCount
        // items are the new batch. The batch may be empty.
        var agents = span.Slice(span.Length - spawnedCount, spawnedCount);
        
        groupDefinition.GroupType.InitializeAgents(agents, context);
        
        return agents;
    }
    
    public static ReadOnlySpan<Agent> SpawnAgents(this CrewGroup group, UnitSpawner spawner, ReadOnlySpan<QTransform> spawnPoints, CrewContext context)
    {
        ref var list = ref group.AgentList;
        ref var groupDefinition = ref group.Definition;
        
        // Ensure additional space
        list.EnsureSpace(spawnPoints.Length);
        
        // Spawn and store new agents
        foreach (var spawnPoint in spawnPoints)
        {
            var prefab = groupDefinition.GetRandomPrefab();
            var agent = spawner.InstantiateSafe(prefab, spawnPoint);
            list.Add(agent);
        }
        
        // Get spawned agents
        var span = list.AsSpan();
        // Every spawn point yields exactly one agent, so the new batch is the last
        // spawnPoints.Length items. These agents are initialized before SpawnSafe runs on each of
        // them.
        var agents = span.Slice(span.Length - spawnPoints.Length, spawnPoints.Length);
        
        // Initialize spawned agents
        groupDefinition.GroupType.InitializeAgents(agents, context);
        
        // Spawn agents
        foreach (var agent in agents)
            spawner.SpawnSafe(agent);
        
        return agents;
    }
}
