/*
 * Keeps running Inside while the agent is inside an interior. It also keeps running after the
 * agent leaves, as long as the train it was on has not finished in Deploy state. The train is
 * looked up from the interior's parents only when the interior changes, and it is cached between
 * ticks.
 */
using UnityEngine;

[NodeDescription("Is Onboard", "Runs Inside node when agent is on packed drillship, otherwise returns Failure.")]
public class IsOnBoardNode : AiNode
{
    [SerializeReference] public AiNode Inside;
    [Parameter] public InteriorBehaviour InteriorBehaviour;

    private GameObject m_interior;
    private Train m_train;

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        return Tick();
    }

    public override AiResult OnStart()
    {
        return Tick();
    }

    public override void OnStop()
    {

    }

    public override AiResult Tick()
    {
        if (InteriorBehaviour.IsInside)
        {
            if (m_interior != InteriorBehaviour.Interior)
            {
                m_interior = InteriorBehaviour.Interior;
                m_train = m_interior.GetComponentInParent<Train>();
            }

            return Inside;
        }

        // Exiting drillship state
        if (m_train != null)
        {
            // Still in deploy state
            if (!m_train.HasFinished || m_train.State != TrainState.Deploy)
            {
                // The fallthrough to Failure happens only when the train has finished and its
                // state is Deploy; every other combination keeps Inside running.
                return Inside;
            }

            // Already in exit state
        }

        // Reset train reference if no longer on some train
        m_train = null;
        // Clearing both caches forces a fresh parent lookup the next time the agent is inside.
        m_interior = null;

        return AiResult.Failure;
    }
}
