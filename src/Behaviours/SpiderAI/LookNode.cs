using UnityEngine;
using UnityEngine.AI;

[NodeDescription("Look", "Rotate agent randomly and wait. Failure when agent is null.")]
public class LookNode : AiNode
{
    [Parameter] public NavMeshAgent Agent;
    [Parameter] public float Angle = 270f;
    [Parameter] public float AngularSpeed = 90f;
    [SerializeReference, Tooltip("Executed when rotation finished. When node finishes, new target is chosen and rotation starts again.")] public AiNode Wait;

    private Vector3 m_originalForward;
    private Vector3 m_rotationTarget;

    public override float TickInterval => 0f;

    public override AiResult OnStart()
    {
        if (Agent == null)
        {
            return AiResult.Failure;
        }

        m_originalForward = Agent.transform.forward;
        m_rotationTarget = GetRotationTarget();

        return Tick();
    }

    private Vector3 GetRotationTarget()
    {
        return Agent.transform.position + Quaternion.AngleAxis(Random.Range(-Angle / 2f, Angle / 2f), Vector3.up) * m_originalForward;
    }

    public override AiResult Tick()
    {
        // If no child is running and we're close to target angle, run execute child and do nothing
        if (!HasChild && Agent.RotateTowards(m_rotationTarget, AngularSpeed) < 1f)
        {
            return Wait;
        }

        // Otherwise do nothing, there's nothing else we can do
        return null;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // Child node failure, tell parent engage failed
        if (!childResult)
        {
            return AiResult.Failure;
        }

        // Otherwise return success, will loop back into Seek again
        return AiResult.Success;
    }

    public override void OnStop()
    {
        
    }
}
