/*
 * Turns a NavMeshAgent toward a Target's aim point, or toward TargetPosition when Target is null.
 * The node fails at start if there is no agent and succeeds once the turn is close enough. It is a
 * leaf, so child results are ignored.
 */
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("RotateTo", "Rotate agent to face target, returns Success. Failure when agent is null.")]
public class RotateToNode : AiNode
{
    [Parameter]
    public NavMeshAgent Agent;
    [Parameter]
    [Tooltip("Target to rotate towards, when null TargetPosition is used")]
    public Target Target;
    [Parameter]
    [Tooltip("Position toward to rotate, used only when Target is null")]
    public Vector3 TargetPosition;
    [Parameter]
    public float AngularSpeed = 90;

    /// <summary>
    /// An interval of zero, so every Tick call runs another rotation step.
    /// </summary>
    public override float TickInterval
    {
        get { return 0; }
    }

    public override AiResult OnStart()
    {
        if (Agent == null)
        {
            return AiResult.Failure;
        }
        return Tick();
    }

    public override AiResult Tick()
    {
        // Success (true) once the value returned by RotateTowards drops below 1; otherwise the
        // node returns null and keeps turning on later ticks.
        if (Agent.RotateTowards(Target != null ? Target.WorldAimPoint : TargetPosition, AngularSpeed) < 1f)
        {
            return true;
        }
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return null;
    }

    public override void OnStop()
    {
    }
}
