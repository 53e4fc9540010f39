/*
 * Runs an optional child while spawning one extra thread for each ThreadRoots entry, all attached
 * at this node's stack index. Child completion arrives through OnChildFinished, and thread
 * completion arrives through OnEvent with the thread root as its argument. Both route through
 * HandleResult, which maps the configured AiResultKind to finishing, respawning or restarting, or
 * to waiting until nothing started here is still running.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Splits execution into multiple threads, threads are stopped when this node is stopped
/// </summary>
[NodeDescription("Fork", "Splits execution into multiple threads, threads are stopped when this node is stopped")]
public class AiNodeFork : AiNode
{
    public AiResultKind OnThreadSuccess;
    public AiResultKind OnThreadFailure = AiResultKind.Failure;
    public AiResultKind OnChildSuccess;
    public AiResultKind OnChildFailure = AiResultKind.Failure;
    public bool FinishedResult = true;

    [SerializeReference]
    public AiNode Child;

    [SerializeReference]
    public AiNode[] ThreadRoots = EmptyArray<AiNode>.Value;

    public override float TickInterval => 0f;

    public AiNodeFork()
    {
    }

    public AiNodeFork(AiNode child, params AiNode[] threadRoots)
    {
        Child = child;
        ThreadRoots = threadRoots;
    }

    public override AiResult OnStart()
    {
        foreach (var root in ThreadRoots)
        {
            // Each thread is named by its root's ToString and attached at the fork's processing
            // index.
            AiThread.Current.SpawnThread(root.ToString(), root, AiThread.Current.ProcessingNodeIndex);
        }

        if (Child == null)
        {
            return AiResult.None;
        }

        return AiResult.Child(Child);
    }

    public override void OnStop()
    {
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        var result = childResult ? OnChildSuccess : OnChildFailure;
        return HandleResult(result, childNode, false);
    }

    public override AiResult Tick()
    {
        return AiResult.None;
    }

    public override AiResult OnEvent(AiEventArgs args)
    {
        switch (args.Kind)
        {
            case AiEventKind.ThreadSuccess:
                return HandleResult(OnThreadSuccess, (AiNode)args.Argument, true);
            case AiEventKind.ThreadFailure:
                return HandleResult(OnThreadFailure, (AiNode)args.Argument, true);
            case AiEventKind.ThreadStop:
                // A stopped thread is handled as None, so the fork finishes only if nothing else
                // is still running.
                return HandleResult(AiResultKind.None, (AiNode)args.Argument, true);
        }
        return null;
    }

    private AiResult HandleResult(AiResultKind behaviour, AiNode node, bool isThread)
    {
        switch (behaviour)
        {
            case AiResultKind.Success:
                return AiResult.Success;
            case AiResultKind.Failure:
                return AiResult.Failure;
            case AiResultKind.Child:
            case AiResultKind.RestartChild:
                // A thread result respawns the thread from the same root node, while a child
                // result restarts the child.
                if (isThread)
                {
                    AiThread.Current.SpawnThread(node.ToString(), node, AiThread.Current.ProcessingNodeIndex);
                    return AiResult.None;
                }
                return AiResult.RestartChild(node);
            default:
                // Any other kind waits; once nothing is running, FinishedResult picks the final
                // outcome, with true giving Success and false giving Failure.
                if (!IsRunning())
                {
                    if (!FinishedResult)
                    {
                        return AiResult.Failure;
                    }
                    return AiResult.Success;
                }
                return AiResult.None;
        }
    }

    private bool IsRunning()
    {
        // Stack entries above the fork's index mean work is still running. For example, with
        // ProcessingNodeIndex 2, StackSize 4 counts as running, while StackSize 3 falls back to
        // whether GetChildren for index 2 yields anything.
        if (AiThread.Current.StackSize <= AiThread.Current.ProcessingNodeIndex + 1)
        {
            return AiThread.Current.GetChildren(AiThread.Current.ProcessingNodeIndex).MoveNext();
        }
        return true;
    }
}
