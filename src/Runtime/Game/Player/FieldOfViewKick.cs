/*
 * Widens the camera's field of view while the character controller moves faster than
 * SpeedThreshold and eases it back otherwise, adding a curve-shaped share of ExtraFovRunning to
 * the field of view captured in Start.
 */
using UnityEngine;

public class FieldOfViewKick : MonoBehaviour
{
    [Tooltip("Speed at which FOV kick occurs")]
    public float SpeedThreshold = 6.0f;
    [Tooltip("Field of view increase when running in degrees")]
    public float ExtraFovRunning = 3.0f;

    [Tooltip("How long it will take to increase the field of view")]
    public float TimeToIncrease = 1.0f;
    [Tooltip("How long it will take to decrease the field of view")]
    public float TimeToDecrease = 1.0f;

    [Tooltip("The curve how field of view will be increased or decreased")]
    public AnimationCurve Curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    public Camera Camera;
    public CharacterController Controller;

    [SerializeField]
    [HideInInspector]
    private float m_originalFov;
    private float m_normalizedTime = 0.0f;

    private void Start()
    {
        m_originalFov = Camera.fieldOfView;    
    }

    private void Update()
    {
        if (!Controller.enabled)
        {
            return;
        }

        AnimationCurve curve = this.Curve ?? AnimationCurves.EaseInOut;
        // Squared values are compared to avoid a square root; the default threshold 6 compares
        // against 36.
        float timeChange = Controller.velocity.sqrMagnitude > SpeedThreshold * SpeedThreshold ? TimeToIncrease : -TimeToDecrease;

        // The normalized time moves 1/TimeToIncrease per second up or 1/TimeToDecrease down; with
        // TimeToIncrease 1, 0.5 s of running gives 0.5, the ease-in-out curve returns 0.5, and 1.5
        // degrees are added.
        m_normalizedTime = Mathf.Clamp01(m_normalizedTime + Time.deltaTime / timeChange);
        Camera.fieldOfView = m_originalFov + curve.Evaluate(m_normalizedTime) * ExtraFovRunning;
    }
}
