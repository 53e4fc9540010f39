/*
 * Chases a Target by writing its position into Destination every 0.25 seconds. The first time, it
 * spawns a separate "AttackMove" thread that runs Move. Starting only reports progress; ticks do
 * the work. The node fails when Target is null and otherwise keeps running, ignoring any child
 * results.
 */
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("Ram", "Rams the target")]
public class RamNode : AiNode
{
    [SerializeReference] public AiNode Move;
    public AiVariable<Vector3> Destination;
    [Parameter] public NavMeshAgent Agent;
    [Parameter] public Target Target;
    [Parameter] public GameObject DamageTrigger;

    public override float TickInterval => 0.25f;

    public override AiResult OnStart()
    {
        return AiResult.Progress;
    }

    public override void OnStop()
    {
        
    }

    public override AiResult Tick()
    {
        if (Target == null)
        {
            return false;
        }

        // The position is refreshed on every tick, and the already running move thread reads the
        // same variable.
        Destination.Value = Target.transform.position;

        EnableMovement(true);

        // Returns null instead of a result, as OnChildFinished does, while the move thread carries
        // the movement.
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return null;
    }

    private void EnableMovement(bool enable)
    {
        if (!enable)
        {
            StopChildThreads();
            return;
        }

        // Start moving to target if we don't have a thread for it already
        if (!HasChildThreads)
        {
            AiThread.Current.SpawnThread("AttackMove", Move, AiThread.Current.ProcessingNodeIndex);
        }
    }
}
