/*
 * Walks a patrol path one point per run. Start writes the current point's position into
 * Destination and runs Move. Success advances CurrentIndex for the next run, while failure keeps
 * it so the same point is tried again. Points are visited in order with wraparound, or chosen at
 * random when RandomOrder is set.
 */
using UnityEngine;

/// <summary>
/// Move to next point of the patrol path
/// </summary>
[NodeDescription("SelectDestination", "Selects a destination defined by Path parameter. Failure when Path is null or empty.")]
public class SelectDestinationNode : AiNode
{
    [SerializeReference]
    public AiNode Move;

    [Tooltip("Exposed for saving. If you are using the Random order and want the first position choosen to be random set this value to < 0")]
    public AiVariable<int> CurrentIndex;
    public AiVariable<Vector3> Destination;

    [Parameter]
    public PatrolPath Path;
    [Parameter]
    public bool RandomOrder;

    public override AiResult OnStart()
    {
        if (Path == null || Path.Length == 0)
        {
            return AiResult.Failure;
        }

        // A negative index is replaced before use; in sequential order, -1 becomes (−1 + 1) %
        // Length = 0, the first point.
        if (CurrentIndex.Value < 0)
        {
            ChangeIndex();
        }

        Destination.Value = Path[CurrentIndex.Value].position;
        return Move;
    }

    public override void OnStop()
    {
    }

    public override AiResult Tick()
    {
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (childResult)
        {
            ChangeIndex();
        }

        return childResult ? AiResult.Success : AiResult.Failure;
    }

    private void ChangeIndex()
    {
        // Integer Random.Range excludes its maximum, so random picks stay in 0..Length-1 and may
        // repeat the current point; in order, index 2 on a 3-point path wraps to 0.
        CurrentIndex.Value = RandomOrder ? Random.Range(0, Path.Length) : (CurrentIndex.Value + 1) % Path.Length;
    }
}
