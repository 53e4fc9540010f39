/*
 * Plays a spider jump as a state machine running NotStarted, Preparing, Jumping, Landing. OnStart
 * needs a NetworkIdentity cached from Animator and fails without one; otherwise it resets the
 * state and ticks. Each animation trigger is set locally and also sent over the network with that
 * identity. TickInterval holds the node during the start and landing phases, while Jumping ticks
 * with no interval so the position can be placed by hand on a gravity arc from StartPosition.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

[NodeDescription("Jump", "Takes care of the jumping sequence")]
public class JumpNode : AiNode
{
    [Parameter] public NavMeshAgent Agent;
    [Parameter] public Animator Animator;
    [Parameter, Tooltip("The time it takes for the spider to begin jumping")]public float SpiderJumpStartTime = 1f;
    [Parameter, Tooltip("The time it takes for the spider to land from the jump")] public float SpiderJumpLandTime = 1f;
    [Parameter, Tooltip("Flying speed multiplier")] public float SpiderFlyingSpeed = 0.8f;
    [Parameter, Tooltip("The direction of the jump")] public Vector3 JumpDirection;
    [Parameter, Tooltip("The starting position of the jump")] public Vector3 StartPosition;
    [Parameter, Tooltip("The duration of the jump")] public float JumpDuration;
    [Parameter, Tooltip("The speed of the jump")] public float JumpSpeed;
    [Parameter, Tooltip("Use to adjust the gravity force effecting the spider")] public float SpiderWeight;

    private float m_jumpTime;
    private JumpState m_jumpState;
    private NetworkIdentity m_identity;

    /// <summary>
    /// Preparing waits SpiderJumpStartTime before the next tick, and Landing waits
    /// SpiderJumpLandTime; the other states tick without delay.
    /// </summary>
    public override float TickInterval
    {
        get
        {
            if (m_jumpState == JumpState.Preparing)
            {
                return SpiderJumpStartTime;
            }

            if (m_jumpState == JumpState.Landing)
            {
                return SpiderJumpLandTime;
            }

            return 0f;
        }
    }

    public override AiResult OnStart()
    {
        if (Animator.TryCacheComponentSafe(ref m_identity))
        {
            m_jumpState = JumpState.NotStarted;
            m_jumpTime = 0.0f;

            return Tick();
        }

        return AiResult.Failure;
    }

    public override void OnStop()
    {

    }

    public override AiResult Tick()
    {
        // The first tick after the Preparing wait moves straight into Jumping, so the switch never
        // handles Preparing itself.
        if (m_jumpState == JumpState.Preparing)
        {
            m_jumpState = JumpState.Jumping;
        }

        switch (m_jumpState)
        {
            case JumpState.NotStarted:

                m_jumpState = JumpState.Preparing;
                Animator.SetTrigger(AnimatorHash.JumpStart);
                AnimatorTriggerRpc.SendRpc(m_identity, AnimatorHash.JumpStart);

                break;

            case JumpState.Jumping:

                // The position is StartPosition plus flatVelocity times time plus a gravity drop
                // scaled by SpiderWeight. With JumpDirection (1,0,0), JumpSpeed 5, SpiderWeight 1
                // and time 0.5, that is StartPosition plus (2.5, -1.23, 0).
                Vector3 flatVelocity = JumpDirection * JumpSpeed;
                
                //Get the x and z position
                float time = System.Math.Clamp(m_jumpTime, 0f, JumpDuration); 

                // Manually calculate the position of the spider 
                Agent.transform.position = StartPosition + flatVelocity * time + 0.5f * Vector3.up * -9.81f * SpiderWeight * time * time;

                // Check if at end of jump
                if(time == JumpDuration)
                {
                    // The equality holds because time is clamped to JumpDuration once m_jumpTime
                    // passes it. The ground is sampled within one unit using the agent's area
                    // mask; if nothing is found, the agent stays where the arc put it.
                    m_jumpState = JumpState.Landing;

                    //Get position on ground to set onto NavMesh when done jumping 
                    if (NavMesh.SamplePosition(Agent.transform.position, out var ground, 1f, Agent.areaMask))
                    {
                        //Set up spider on Ground
                        Agent.Warp(ground.position);
                        Agent.SetDestination(ground.position);
                        Agent.nextPosition = ground.position;
                    }
                    

                    Animator.SetTrigger(AnimatorHash.JumpEnd);
                    AnimatorTriggerRpc.SendRpc(m_identity, AnimatorHash.JumpEnd);

                }
                // Time advances after the position is set, so the first Jumping tick places the
                // spider at StartPosition. A SpiderFlyingSpeed of 0.8 makes a JumpDuration of 1
                // last 1.25 seconds of game time.
                m_jumpTime += Time.deltaTime * SpiderFlyingSpeed;    
                break;

            case JumpState.Landing:

                return AiResult.Success;

            default:
                return AiResult.Progress;
        }

        return AiResult.Progress;
    }

 

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        throw new System.InvalidOperationException("Leaf node has no children");
    }

    private enum JumpState
    {
        NotStarted,
        Preparing,
        Jumping,
        Landing
    }
}
