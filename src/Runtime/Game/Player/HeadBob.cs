/*
 * Bobs the camera and first-person tools from the footstep count while the character controller is
 * enabled, and adds a downward dip on landing. Horizontal and vertical offsets sample their curves
 * at the step's phase, the dip plays once over LandingBobDuration, and the sum is scaled by the
 * HeadBobAndShake option. Tools move by the offset times (1 - FirstPersonScale), so with 0.2 they
 * follow 80% of the camera's bob.
 */
using UnityEngine;

public class HeadBob : MonoBehaviour
{
    public float FirstPersonScale = 0.2f;

    public float VerticalBobRange = 0.07f;
    public float HorizontalBobRange = 0.07f;
    public int VerticalBobStepCount = 1;
    public int HorizontalBobStepCount = 2;
    public AnimationCurve VerticalBobCurve = AnimationCurves.Clone(AnimationCurves.MinusCos);
    public AnimationCurve HorizontalBobCurve = AnimationCurves.Clone(AnimationCurves.MinusCos);

    public float LandingBobAmount = 0.1f;
    public float LandingBobDuration = 0.2f;
    public AnimationCurve LandingBobCurve = AnimationCurves.Clone(AnimationCurves.Triangle);

    public Transform Camera;
    public Transform FirstPersonTools;
    public CharacterController Controller;
    public ControllerFootsteps Footsteps;

    private Vector3 m_originalCameraPos;
    private Vector3 m_originalToolPos;

    private bool m_isGrounded;
    private float m_landingBobTime = 1f;

    private void Start()
    {
        m_originalCameraPos = Camera.localPosition;
        m_originalToolPos = FirstPersonTools.localPosition;
    }

    private void Update()
    {
        if (!Controller.enabled)
        {
            return;
        }

        Vector3 bobPos;
        bobPos.x = CalculateBob(HorizontalBobCurve ?? AnimationCurves.MinusCos, HorizontalBobRange, HorizontalBobStepCount, Footsteps.Step);
        bobPos.y = CalculateBob(VerticalBobCurve ?? AnimationCurves.MinusCos, VerticalBobRange, VerticalBobStepCount, Footsteps.Step);
        bobPos.z = 0f;

        // A landing is the frame grounded turns true after being false; it restarts the dip from
        // time 0.
        if (!m_isGrounded && Controller.isGrounded)
        {
            m_landingBobTime = 0f;
        }
        m_isGrounded = Controller.isGrounded;

        if (m_landingBobTime < 1f)
        {
            // The time climbs by deltaTime / LandingBobDuration and the dip stops once it reaches
            // 1, which is also the starting value so no dip plays before the first landing.
            m_landingBobTime += Time.deltaTime / LandingBobDuration;

            bobPos.y -= LandingBobCurve.Evaluate(m_landingBobTime) * LandingBobAmount;
        }

        if (Camera != null)
        {
            Camera.localPosition = m_originalCameraPos + bobPos * Options.Instance.HeadBobAndShake;
        }

        if (FirstPersonTools != null)
        {
            FirstPersonTools.localPosition = m_originalToolPos - bobPos * (FirstPersonScale - 1f) * Options.Instance.HeadBobAndShake;
        }
    }

    private static float CalculateBob(AnimationCurve curve, float range, int stepCount, double step)
    {
        float timeMax = curve[curve.length - 1].time;
        // Wraps the step into one cycle: with stepCount 2 and step 3.5, 3.5 % 2 = 1.5 and 1.5 / 2
        // = 0.75, then scaled to the curve's last key time.
        float normalizedTime = (float)(step % stepCount / stepCount);

        return curve.Evaluate(normalizedTime * timeMax) * range;
    }
}
