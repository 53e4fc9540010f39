/*
 * Turns RotatingObject about its own up axis. It turns toward a Target or Destination, or, with
 * UseTarget off, toward the NavAgent's direction of travel. Each tick is limited to
 * MaxRotationSpeed degrees per second. When a Child is set, the node returns it from start and
 * from every tick, and maps the child's outcome to Success or Failure. Without a child, it reports
 * Progress while turning and Success once the remaining angle falls below MinimumRotation.
 */
using UnityEngine;
using UnityEngine.AI;

[NodeDescription("RotateTowards", "Rotate object to face the target or the direction")]
public class RotateTowardsNode : AiNode
{
    [SerializeReference]
    public AiNode Child;

    [Parameter]
    [Tooltip("The object that is being rotated")]
    public Component RotatingObject;
    [Parameter]
    public NavMeshAgent NavAgent;
    [Parameter]
    public Component Target;
    [Parameter]
    [Tooltip("Can be used instead of target, used when target is null")]
    public Vector3 Destination;

    [Parameter]
    [Tooltip("Uses target/destination to always look at them or if set to false uses the agent rotation")]
    public bool UseTarget = true;
    [Parameter]
    [Tooltip("The maximum angle in degrees allowed for this rotation per second")]
    public float MaxRotationSpeed;
    [Parameter]
    [Tooltip("The angle necessary for the object to start rotating")]
    public float MinimumRotation = 1.0f;

    const float m_smoothAngleChangeSpeed = 1.0f;

    public override float TickInterval
    {
        get { return 0; }
    }

    public override AiResult OnStart()
    {
        return Child ?? (AiResult)AiResult.Progress;
    }

    public override void OnStop()
    {
    }

    public override AiResult Tick()
    {
        Vector3 rotationVector = Target != null ? Target.transform.position : Destination;

        // Without UseTarget, the agent's normalized velocity is the facing direction; if NavAgent
        // is null, the point chosen above is used unchanged as a direction.
        if (!UseTarget)
        {
            rotationVector = NavAgent != null ? NavAgent.velocity.normalized : rotationVector;
        }
        else
        {
            rotationVector = rotationVector - RotatingObject.transform.position;
        }

        // Both vectors are flattened onto XZ before comparing, so height differences and tilt do
        // not count toward the angle.
        Vector2 newAngle = new Vector2(rotationVector.x, rotationVector.z).normalized;
        Vector2 currentAngle = new Vector2(RotatingObject.transform.forward.x, RotatingObject.transform.forward.z).normalized;
        float angle = Vector2.Angle(newAngle, currentAngle);

        // A zero vector gives no direction to face (for example, a stopped agent), so it is
        // treated like an angle already within MinimumRotation.
        if (rotationVector != Vector3.zero && Mathf.Abs(angle) >= MinimumRotation)
        {
            var direction = (new Vector3(rotationVector.x, 0, rotationVector.z)).normalized;

            // Crossing twice gives the part of the flat direction perpendicular to the object's
            // up, so LookRotation keeps that up vector and the turn happens only around it.
            var rotationAxis = Vector3.Cross(direction, RotatingObject.transform.up);
            var lookRotation = Quaternion.LookRotation(Vector3.Cross(RotatingObject.transform.up, rotationAxis), RotatingObject.transform.up);

            // The step is scaled by frame time, so a speed of 90 with a 0.02 s frame turns at most
            // 1.8 degrees on this tick.
            var maxDegreesDelta = MaxRotationSpeed * Time.deltaTime;
            RotatingObject.transform.rotation = Quaternion.RotateTowards(RotatingObject.transform.rotation, lookRotation, maxDegreesDelta);

            return Child ?? (AiResult)AiResult.Progress;
        }

        return Child ?? (AiResult)AiResult.Success;
    }

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (childResult == false)
            return AiResult.Failure;

        return AiResult.Success;
    }
}
