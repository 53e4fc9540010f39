/*
 * Defines four crew group types. Three of them scale the base group size by a game setting, and
 * all of them can set targets for spawned agents. Attackers defend the player's drillship;
 * defenders guard the crew's location or the mission's structure or drillship; workers patrol or
 * guard the mission's structure or patrol path; patrol groups set nothing. Workers get a size of
 * zero unless the mission has something for them to work on.
 */
using System;
using UnityEngine;

public class AttackCogGroup : CrewGroupType
{
    public override int CalculateGroupSize(float agentCount, int playerCount, CrewContext context)
    {
        // E.g. 4 agents with a setting of 1.5 passes 6 to the base calculation.
        return base.CalculateGroupSize(agentCount * GameSettings.Current.AttackGroupSize, playerCount, context);
    }

    public override void InitializeAgents(ReadOnlySpan<Agent> agents, CrewContext context)
    {
        GameState gameState = GlobalGameState.GetState();
        // Every agent in the group gets the player's drillship as its DefendTarget.
        var target = gameState.PlayerDrillship.GetGameObject();
        foreach (var agent in agents)
        {
            agent.TrySetBrainVariable("DefendTarget", target);
        }
    }
}

public class DefenseCogGroup : CrewGroupType
{
    public override int CalculateGroupSize(float agentCount, int playerCount, CrewContext context)
    {
        return base.CalculateGroupSize(agentCount * GameSettings.Current.DefenseGroupSize, playerCount, context);
    }

    public override void InitializeAgents(ReadOnlySpan<Agent> agents, CrewContext context)
    {
        // Crew location data takes priority over mission data, and a mission structure over a
        // mission drillship. If none of them is present, no target is set.
        if (context.Crew.TryGetData(out CrewLocationData crewLocation))
        {
            Defend(agents, crewLocation.Owner);
            return;
        }

        if (context.Mission.TryGetData(out CogMissionData mission))
        {
            if (mission.Structure != null)
            {
                Defend(agents, mission.Structure.GetGameObject());
            }
            else if (mission.Drillship != null)
            {
                Defend(agents, mission.Drillship.GetGameObject());
            }
        }
    }

    private void Defend(ReadOnlySpan<Agent> agents, GameObject location)
    {
        // Agents with AgentPatrol follow the location's patrol path when it has one. All other
        // agents get the location as their DefendTarget.
        bool hasPatrolPath = location.TryGetComponentSafe(out PatrolPath patrolPath);
        foreach (var agent in agents)
        {
            if (hasPatrolPath && agent.TryGetComponent(out AgentPatrol agentPatrol))
            {
                agentPatrol.Path = patrolPath;
            }
            else
            {
                agent.TrySetBrainVariable("DefendTarget", location);
            }
        }
    }
}

public class PatrolCogGroup : CrewGroupType
{
    public override int CalculateGroupSize(float agentCount, int playerCount, CrewContext context)
    {
        return base.CalculateGroupSize(agentCount * GameSettings.Current.AttackGroupSize, playerCount, context);
    }

    public override void InitializeAgents(ReadOnlySpan<Agent> agents, CrewContext context)
    {
    }
}

public class WorkCogGroup : CrewGroupType
{
    public override int CalculateGroupSize(float agentCount, int playerCount, CrewContext context)
    {
        // Returns zero workers when there is no mission data or the mission has neither a
        // structure nor a patrol path.
        if (!context.Mission.TryGetData(out CogMissionData mission) || (mission.Structure == null && mission.PatrolPath == null))
            return 0;
        
        return base.CalculateGroupSize(agentCount * GameSettings.Current.WorkGroupSize, playerCount, context);
    }

    public override void InitializeAgents(ReadOnlySpan<Agent> agents, CrewContext context)
    {
        if (context.Mission.TryGetData(out CogMissionData mission))
        {
            if (mission.Structure != null)
            {
                foreach (var agent in agents)
                {
                    // Without a structure location or an AgentPatrol component, the agent guards
                    // the structure itself.
                    if (mission.Structure.Location != null && agent.TryGetComponent(out AgentPatrol agentPatrol))
                    {
                        agentPatrol.Path = mission.Structure.Location.PatrolPath;
                    }
                    else
                    {
                        agent.TrySetBrainVariable("DefendTarget", mission.Structure.gameObject);
                    }
                }
            }
            else if (mission.PatrolPath != null)
            {
                foreach (var agent in agents)
                {
                    // Agents without AgentPatrol get no target in this branch.
                    if (agent.TryGetComponent(out AgentPatrol agentPatrol))
                    {
                        agentPatrol.Path = mission.PatrolPath;
                    }
                }
            }
        }
    }
}
