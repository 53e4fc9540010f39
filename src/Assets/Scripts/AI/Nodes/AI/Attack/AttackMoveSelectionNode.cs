/*
 * Each tick tries to pick an attack move from AttackMoveSet. On success it records the use time,
 * schedules the next allowed attack, sends an RPC and reports Progress. Otherwise it returns the
 * Move node.
 */
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("AttackMoveSelector", "Selects a an attack move and uses it if possible, otherwise moves.")]
public class AttackMoveSelectionNode : AiNode
{
    [Parameter]
    public float RefreshTime = 0.1f;
    [Parameter]
    public float CooldownBetweenAttacks = 0.1f;
    [Parameter]
    public bool CanUseAttack = true;
    [Tooltip("Executed when the was no possible attack to be made"), SerializeReference]
    public AiNode Move;
    
    [Parameter]
    public NavMeshAgent Agent;
    [Parameter]
    public Behaviour Target;
    [Parameter]
    public AttackMoveSet AttackMoveSet;

    private float m_timeForNextAttack;
    /// <summary>
    /// The value -1 means no attack is running. OnStop and a failed selection both restore it.
    /// </summary>
    private int m_index = -1;
    
    /// <summary>
    /// During an attack the next tick waits for that move's Duration; otherwise it comes after
    /// RefreshTime.
    /// </summary>
    public override float TickInterval => m_index == -1 ? RefreshTime : AttackMoveSet.Moves[m_index].Duration;

    public override AiResult OnStart()
    {
        return Tick();
    }

    public override void OnStop()
    {
        m_index = -1;
    }

    public override AiResult Tick()
    {
        if (Target != null && CanUseAttack && Time.time > m_timeForNextAttack &&
            AttackMoveSet.TryFindPossibleAttackMove(Agent, Target.transform, out m_index))
        {
            AttackMoveSet.UseTimes[m_index] = Time.time;
            // For example, a Duration of 1.2 with a cooldown of 0.1 blocks new attacks for 1.3
            // seconds.
            m_timeForNextAttack = Time.time + AttackMoveSet.Moves[m_index].Duration + CooldownBetweenAttacks;
            AttackMoveEventRpc.SendRpc(AttackMoveSet.Identity, m_index);
            return AiResult.Progress;
        }

        m_index = -1;
        // The index is reset first, so TickInterval falls back to RefreshTime while moving.
        return Move;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // A failed child fails this node, while a successful one triggers another attempt to
        // attack.
        if (!childResult)
        {
            return childResult;
        }
        return Tick();
    }
}
