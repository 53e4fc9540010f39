/*
 * Keeps a turret's target provider pointed at the current Target while Move runs. Start hands
 * control to Move. Every second, Tick refreshes TargetProvider.Target and returns Move again.
 * Stopping clears the target. With VisibilityCheck on, a ray is cast from AimOrigin to the
 * target's aim point, and only a clear or enemy-blocked line keeps the target set.
 */
using UnityEngine;

[NodeDescription("SetTurretTarget", "Tries to set the current target as the turrets target")]
public class SetTurretTargetNode : AiNode
{
    [SerializeReference]
    public AiNode Move;

    [Parameter]
    public Transform AimOrigin;
    [Parameter]
    public Target Target;
    [Parameter]
    public Team Team;
    [Parameter]
    [Tooltip("Target provider to directly set target for the turret")]
    public TurretTargetProvider TargetProvider;
    [Parameter]
    [Tooltip("The shooting range of the turret")]
    public float TurretRange;
    [Parameter]
    [Tooltip("Performes a visibility check before setting the target. When check fails, turret will be able to fire freely.")]
    public bool VisibilityCheck;
    [Parameter]
    [Tooltip("Visibility can be obstructed by self.")]
    public bool VisibilitySelfObstruction;

    public override float TickInterval
    {
        get { return 1f; }
    }

    public override AiResult OnStart()
    {
        return Move;
    }

    public override void OnStop()
    {
        TargetProvider.Target = null;
    }

    public override AiResult Tick()
    {
        // A missing target clears the provider at once, so the turret does not keep aiming at a
        // stale one.
        if (Target == null)
        {
            TargetProvider.Target = null;
        }
        else
        {
            UpdateTarget();
        }

        return Move;
    }

    void UpdateTarget()
    {
        if (!VisibilityCheck)
        {
            TargetProvider.Target = Target;
            return;
        }

        var distance = Vector3.Distance(AimOrigin.position, Target.WorldAimPoint);

        // Out of range, nothing is cast and the provider keeps whatever target it already had.
        if (TurretRange >= distance)
        {
            distance = Mathf.Min(distance, TurretRange);

            Contact hit;
            float hitDistance;

            if (VisibilitySelfObstruction)
            {
                // Passes the node's own Team transform to HitHelper.RaycastHit; the resulting
                // contact is always evaluated, even when it has no collider, which clears the
                // target.
                HitHelper.RaycastHit(new Ray(AimOrigin.position, Target.WorldAimPoint - AimOrigin.position), distance, Team.transform, false, out hitDistance, out hit);
                SetTurretTarget(hit);
            }
            else
            {
                RaycastHit raycastHit;
                // Only physical-object layers are hit and triggers are ignored; if the ray hits
                // nothing, the provider is left unchanged.
                if (Physics.Raycast(new Ray(AimOrigin.position, Target.WorldAimPoint - AimOrigin.position), out raycastHit, distance, Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore))
                {
                    SetTurretTarget(new Contact(in raycastHit));
                }
            }
        }
    }

    void SetTurretTarget(Contact hit)
    {
        // Any collider within the target's own hierarchy counts as a clear line of fire.
        var validTarget = hit.Collider != null && hit.Collider.transform.IsChildOf(Target.transform);

        if (!validTarget && hit.Collider != null)
        {
            var team = hit.Collider.GetComponentInParent<Team>();
            // A hit on some other enemy still counts: the original Target is assigned, since
            // firing through an enemy is acceptable.
            if (team != null && TeamRelations.IsEnemyOf(Team, team))
            {
                validTarget = true;
            }
        }

        if (TargetProvider != null)
        {
            TargetProvider.Target = validTarget ? Target : null;
        }
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        // The child's result becomes this node's result.
        return childResult;
    }
}
