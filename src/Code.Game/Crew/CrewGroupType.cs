/*
 * Base asset for crew group behaviours. Subclasses set up freshly spawned agents. Group size
 * scales the configured agent count with the number of players.
 */
using System;
using Core;
using UnityEngine;
using static Core.ArrayExtensions;

public abstract class CrewGroupType : ScriptableObject
{
    public abstract void InitializeAgents(ReadOnlySpan<Agent> agents, CrewContext context);

    public virtual int CalculateGroupSize(float agentCount, int playerCount, CrewContext context)
    {
        // Only players beyond the first count toward the multiplier. For example, 4 agents with 3
        // players use GetGroupSizeMultiplier(2); if that returned 1.5, the size would be 6.
        return Mathf.RoundToInt(agentCount * GameSettings.Current.GetGroupSizeMultiplier(Mathf.Max(0, playerCount - 1)));
    }
}
