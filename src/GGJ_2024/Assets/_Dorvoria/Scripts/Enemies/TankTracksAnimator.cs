/*
 * Drives the left and right track animators from the tank's real motion each frame. Each track's
 * speed is the frame's displacement along that track plus a turning term, divided by frame time
 * and scaled by 1 / m_animationSpeed. Start caches the parameter hashes and each track's signed
 * lever arm; OnEnable and Update store the previous position and forward.
 */
using UnityEngine;

public class TankTracksAnimator : MonoBehaviour
{
	[SerializeField, NotNull, UnityEngine.Tooltip("Root object of the left tracks hierarchy. Will be used to get left tracks center and forward direction")]
	private Transform m_leftTracksRoot;
	[SerializeField, NotNull, UnityEngine.Tooltip("Animator responsible for animation of the left tracks")]
	private Animator m_leftTracksAnimator;

	[SerializeField, NotNull, UnityEngine.Tooltip("Root object of the right tracks hierarchy. Will be used to get right tracks center and forward direction")]
	private Transform m_rightTracksRoot;
	[SerializeField, NotNull, UnityEngine.Tooltip("Animator responsible for animation of the right tracks")]
	private Animator m_rightTracksAnimator;

	[SerializeField, UnityEngine.Tooltip("Name of the animation parameter for the left tracks")]
	private string m_leftSpeedParameter = "Speed";
	[SerializeField, UnityEngine.Tooltip("Name of the animation parameter for the right tracks")]
	private string m_rightSpeedParameter = "Speed";

	[SerializeField, UnityEngine.Tooltip("Speed of the tracks animation in game units per second. I.e. - if track speed is equal to this number, parameter will be set to 1")]
	private float m_animationSpeed = 10;

	[SerializeField, UnityEngine.Tooltip("Multiplier for how much rotation affects the tracks. It should be something slightly above 1, because the tracks slip when rotating.")]
	private float m_rotationMultiplier = 1.5f;

	private int m_leftAnimationId;
	private int m_rightAnimationId;

	private float m_speedCoeff;

	private float m_leftTorque = -1;
	private float m_rightTorque = 1;

	private Vector3 m_prevCenter;
	private Vector3 m_prevForward;

	private float m_leftSpeed;
	private float m_rightSpeed;

	[Display(38)] private float CurrentLeftTracksSpeed => m_leftSpeed;
	[Display(44)] private float CurrentRightTracksSpeed => m_rightSpeed;

    private void OnEnable()
    {
	    m_prevCenter = transform.position;
	    // Resetting here keeps the first frame after re-enabling from counting the whole disabled
	    // period's movement as one frame.
	    m_prevForward = transform.forward;
    }

    private void Start()
	{
		m_leftAnimationId = Animator.StringToHash(m_leftSpeedParameter);
		m_rightAnimationId = Animator.StringToHash(m_rightSpeedParameter);

		// A track moving at m_animationSpeed gets a parameter of 1; with the default 10, a speed
		// of 5 units per second gives 0.5.
		m_speedCoeff = 1f / m_animationSpeed;

		var leftTracksDir = m_leftTracksRoot.position - transform.position;
		// This is the vertical part of the offset crossed with the track's forward. It is +1.5 for
		// a forward-facing track 1.5 units to the left and -1.5 on the right, so turning drives
		// the two tracks in opposite directions.
		m_leftTorque = Vector3.Dot(Vector3.Cross(leftTracksDir, m_leftTracksRoot.forward), transform.up);

		var rightTracksDir = m_rightTracksRoot.position - transform.position;
		m_rightTorque = Vector3.Dot(Vector3.Cross(rightTracksDir, m_rightTracksRoot.forward), transform.up);
	}

	private void Update()
	{
		// The clamp keeps a zero frame time, such as while paused, from dividing by zero.
		float step = Mathf.Max(Time.deltaTime, 1.0e-6f);
		
		Vector3 movement = transform.position - m_prevCenter; // positions are already interpolated, so this is good

		// About the sine of the yaw turned since the last frame, positive when turning right. A
		// 0.02 rad turn with a 1.5 lever arm and a 1.5 multiplier adds 0.045 to the left track and
		// -0.045 to the right.
		var rotationCoeff = Vector3.Dot(-transform.right, m_prevForward);

		float leftDisp = Vector3.Dot(movement, m_leftTracksRoot.forward);
		float rightDisp = Vector3.Dot(movement, m_rightTracksRoot.forward);

		leftDisp += rotationCoeff * m_leftTorque * m_rotationMultiplier;
		rightDisp += rotationCoeff * m_rightTorque * m_rotationMultiplier;
		
		m_leftSpeed = leftDisp / step;
		m_rightSpeed = rightDisp / step;

		m_leftTracksAnimator.SetFloat(m_leftAnimationId, m_leftSpeed * m_speedCoeff);
		m_rightTracksAnimator.SetFloat(m_rightAnimationId, m_rightSpeed * m_speedCoeff);

		m_prevCenter = transform.position;
		m_prevForward = transform.forward;
	}
}
