/*
 * Retreats an agent to the point its Despawn component supplies, then despawns it. Each tick asks
 * Despawn for a destination and a radius. If the agent is outside that radius, the node writes the
 * point into the shared Destination variable and runs Move. Once inside, it calls Despawn and then
 * reports Progress until stopped. With no destination it hands control to Child.
 */
using UnityEngine;
using System;

/// <summary>
/// move to spawn point and despawn
/// </summary>
public class RetreatNode : AiNode
{
    [SerializeReference]
    public AiNode Child;

    [SerializeReference]
    public AiNode Move;
    public AiVariable<Vector3> Destination;
    public AiVariable<float> DestinationDistance;

    [Parameter]
    public Agent Self;

    /// <summary>
    /// Set once Despawn() has been called so later ticks do not call it again; OnStart and OnStop
    /// clear it.
    /// </summary>
    bool m_despawnInProgress;

    public override float TickInterval { get { return 1.5f; } }

    public override AiResult OnStart()
    {
        m_despawnInProgress = false;
        return Tick();
    }

    public override void OnStop()
    {
        m_despawnInProgress = false;
    }

    /// <summary>
    /// A finished Move does not end the retreat: the node stays in progress and the next Tick, 1.5
    /// s later, checks the distance again.
    /// </summary>
    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return AiResult.Progress;
    }

    public override AiResult Tick()
    {
        if (m_despawnInProgress)
        {
            return AiResult.Progress;
        }

        Vector3 retreatDestination;
        float retreatDistance;
        if (Self.Despawn.TryGetDestination(out retreatDestination, out retreatDistance))
        {
            // Squared lengths avoid a square root: with a radius of 2 and the agent 3 units away,
            // 9 > 4, so it keeps moving.
            if ((Self.NavMeshAgent.transform.position - retreatDestination).sqrMagnitude > retreatDistance * retreatDistance)
            {
                Destination.Value = retreatDestination;
                // Zero here, while the arrival check above uses the radius from Despawn.
                DestinationDistance.Value = 0;
                return Move;
            }
            else
            {
                Self.Despawn.Despawn();
                m_despawnInProgress = true;
                return AiResult.Progress;
            }
        }

        return Child;
    }
}
