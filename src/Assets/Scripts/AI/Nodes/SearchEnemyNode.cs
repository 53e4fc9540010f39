/*
 * Searches an area by moving to random points around SearchLocation and looking around at each
 * one. Start picks a point within SearchRadius, stores it in Destination and runs Move. When Move
 * ends, whatever its result, Look runs. When Look ends, a new point is picked, and this repeats.
 * The tick interval equals SearchTimeout, and Tick returns false, so the search ends in Failure
 * when the timeout is reached.
 */
using System;
using UnityEngine;

/// <summary>
/// Search for enemy in SearchRadius
/// </summary>
[NodeDescription("SearchEnemy", "Search for enemy at SearchLocation in SearchRadius. Failure when SearchTimeout elapses.")]
public class SearchEnemyNode : AiNode, IAiNodeDebug
{
    [SerializeReference]
    public AiNode Move;
    [SerializeReference]
    public AiNode Look;
    public AiVariable<Vector3> Destination;

    [Parameter]
    public float SearchRadius = 10f;
    [Parameter]
    public float SearchTimeout = 20f;
    [Parameter]
    public Vector3 SearchLocation;
    
    public override float TickInterval { get { return SearchTimeout; } }

    public override AiResult OnStart()
    {
        return MoveToRandomLocation();
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // Child results are ignored; only which child finished decides the next step.
        return ReferenceEquals(childNode, Move) ? Look : MoveToRandomLocation();
    }

    private AiResult MoveToRandomLocation()
    {
        // insideUnitCircle gives a point in the unit disc; with a radius of 10, (0.5, -0.3)
        // becomes the offset (5, 0, -3), using its y as world z.
        var direction = UnityEngine.Random.insideUnitCircle * SearchRadius;
        Destination.Value = SearchLocation + new Vector3(direction.x, 0f, direction.y);
        return Move;
    }

    public override AiResult Tick()
    {
        return false;
    }

    public override void OnStop()
    {
    }

    public void DebugDraw(in AiBrainDebugData data)
    {
        // Prints the node name with elapsed and timeout seconds, both rounded to whole numbers.
        data.Output.ConcatFormat("{0}: {1:0} / {2:0}s", Name, data.ElapsedTime, SearchTimeout).AppendLine();
    }
}
