/*
 * Brings a NavMeshMovement's smoothed velocity to zero over LerpLenght seconds, then succeeds. On
 * start the NavMeshAgent is snapped to the movement's transform and its velocity is cleared. Each
 * frame the smoothed velocity is interpolated from its starting value toward zero. It is a leaf
 * node.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

[NodeDescription("PeriscopeStabilizer", "Waits for the periscope to stabilize before returning success")]
public class PeriscopeStabilizerNode : AiNode
{
    [Parameter] public NavMeshAgent NavAgent;
    [Parameter] public NavMeshMovement Movement;
    [Parameter, Tooltip("How long it takes for the periscope to get back straight")] public float LerpLenght = 1f;
    private float m_currentTime = 0f;
    private Vector2 m_startVelocity = Vector2.zero;

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new System.InvalidOperationException("Leaf node has no children");
    }

    public override float TickInterval => 0f;

    public override AiResult OnStart()
    {
        NavAgent.nextPosition = Movement.transform.position;
        NavAgent.velocity = Vector3.zero;

        // Avoid setting to zero during movement
        m_startVelocity = new Vector2(Mathf.Max(Movement.SmoothVelocity.x, 1f), Mathf.Max(Movement.SmoothVelocity.y, 1f));

        m_currentTime = 0f;

        return Tick();
    }

    public override void OnStop()
    {
        
    }

    public override AiResult Tick()
    {
        if (Movement.SmoothVelocity != Vector2.zero)
        {
            m_currentTime += Time.deltaTime;

            //Lerp the speed to zero when starting tick
            Movement.SmoothVelocity = Vector2.Lerp(m_startVelocity, Vector2.zero, Mathf.Min(m_currentTime / LerpLenght, 1f));
             
            return AiResult.Progress;
        }

        return AiResult.Success;
    }
}
