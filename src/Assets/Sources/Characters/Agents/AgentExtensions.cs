/*
 * Writes values into an agent's brain variables by name, and arranges a group of agents into a
 * triangular formation in which every agent after the first follows the first.
 */
using System;
using UnityEngine;

public static class AgentExtensions
{
    public const string BrainDefendTarget = "DefendTarget";
    public const string BrainFollowTarget = "FollowTarget";
    public const string BrainFollowOffset = "FollowOffset";

    /// <summary>
    /// Returns false when the brain has no variable of that name; the value is stored boxed, with
    /// no type check here.
    /// </summary>
    public static bool TrySetBrainVariable(this Agent agent, string brainVariableName, object value)
    {
        if (agent.Brain.Instance.TryGetVariable(brainVariableName, out AiStorageDefinition definition, out AiStorage storage))
        {
            storage.BoxedValue = value;
            return true;
        }

        return false;
    }


    /// <summary>
    /// The first agent leads, so its follow target is cleared; row and column are carried by ref
    /// across the loop so each follower gets the next slot.
    /// </summary>
    public static void SetLeader(this ReadOnlySpan<Agent> agents, float formationSpacing)
    {
        if (agents.Length > 0)
        {
            var leader = agents[0];
            TrySetFollowTarget(leader, null, default);

            int row = 1, column = 0;
            foreach (var agent in agents.Slice(1))
            {
                TrySetFollowTarget(agent, leader.gameObject, GetTriangleFormation(formationSpacing, ref row, ref column));
            }
        }
    }

    private static Vector3 GetTriangleFormation(float spacing, ref int row, ref int column)
    {
        Vector3 offset;
        // Row r holds r + 1 slots centred on x = 0: row 1 gives x = -0.5s and +0.5s at z = -s, and
        // row 2 gives -s, 0 and +s at z = -2s.
        offset.x = (column - row * 0.5f) * spacing;
        offset.y = 0;
        offset.z = -row * spacing;

        if (column >= row)
        {
            column = 0;
            row++;
        }
        else
        {
            column++;
        }

        return offset;
    }

    public static bool TrySetFollowTarget(Agent agent, GameObject target, Vector3 offset)
    {
        // The && short-circuits, so the offset is not set if setting the target fails; the result
        // is true only when both variables were set.
        return agent.Brain.Instance.TrySetVariable(BrainFollowTarget, target) &&
               agent.Brain.Instance.TrySetVariable(BrainFollowOffset, offset);
    }
}
