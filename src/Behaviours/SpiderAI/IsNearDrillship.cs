/*
 * Runs NearDrillship while the agent is within Distance of any grid of the crew member's primary
 * drillship, and fails otherwise. Ticks run every 2 seconds. The result of the NearDrillship child
 * is ignored and the check simply repeats. The matching drillship object is stored in the
 * Drillship variable.
 */
using UnityEngine;

[NodeDescription("IsNearDrillship", "Returns NearDrillship when agent is near PrimaryDrillship. Returns false when agent is far from PrimaryDrillship or there's no PrimaryDrillship.")]
public class IsNearDrillship : AiNode
{
    [SerializeReference] public AiNode NearDrillship;
    public AiVariable<GameObject> Drillship;
    [Parameter, Tooltip("Required distance from all grid containers")] public float Distance = 20f;
    [Parameter] public TrainCrewMember CrewMember;

    private Drillship m_drillship;

    public override float TickInterval => 2f;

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
        // If not near primary drillship
        if (!IsNear(CrewMember))
        {
            return AiResult.Failure;
        }

        return NearDrillship;
    }

    private bool IsNear(TrainCrewMember crewMember)
    {
        // A null crew member or a failed component lookup counts as not near; the resolved
        // component is cached in m_drillship between calls.
        if(crewMember == null || !crewMember.PrimaryDrillship.TryCacheComponentSafe(ref m_drillship))
        {
            return false;
        }

        // The agent's position comes from the current thread's context, which must be a Component.
        var agent = ((Component)AiThread.Current.Context).transform;

        foreach (var grid in m_drillship.Grids)
        {
            // Skip if distance from grid bounds is too far
            // Both points need to be local in order to use expanded bounds
            var bounds = grid.LocalBounds;
            var localPoint = grid.transform.InverseTransformPoint(agent.position);
            // Expand grows the total size, so adding Distance * 2 moves each face out by Distance:
            // with Distance 20, a 10-unit box becomes 50 units. This is measured in grid-local
            // units.
            bounds.Expand(Distance * 2f);
            if (bounds.Contains(localPoint))
            {
                // The variable is written only on a match, so it keeps its old value when the
                // agent is not near.
                Drillship.Value = m_drillship.gameObject;

                return true;
            }
        }

        return false;
    }
}
