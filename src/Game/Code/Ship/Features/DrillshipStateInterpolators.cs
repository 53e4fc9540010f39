using UnityEngine;

public class DrillshipStateInterpolators : MonoBehaviour
{
    private Train m_train;

    /// <summary>
    /// Returns yaw angle of the drillship on the plane perpendicular to the planet surface.
    /// </summary>
    [DisplayPlay]
    public float TravelHeadingAngle => Vector2.SignedAngle(Vector2.up, m_train.TravelHeading);

    /// <summary>
    /// Returns current travel position.
    /// </summary>
    [DisplayPlay]
    public Vector2 TravelPosition => m_train.TravelPosition;

    /// <summary>
    /// Returns normalized pitch of the drillship.
    /// </summary>
    [DisplayPlay]
    public float PitchInterpolator => m_train.CalculatePitchInterpolator();

    /// <summary>
    /// Returns normalized depth of the drillship.
    /// </summary>
    [DisplayPlay]
    public float DepthInterpolator => m_train.CalculateDepthInterpolator();

    /// <summary>
    /// Returns normalized deploy level of the drillship (doesn't include current offset).
    /// </summary>
    [DisplayPlay]
    public float DeployInterpolator => m_train.CalculateDeployInterpolator();

    // initialization
    private void Awake()
    {
        m_train = GetComponentInParent<Train>();
    }
}
