using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Component for controlling humanoid look in Animator.
/// </summary>
[ExecuteAlways]
public class LookAt : MonoBehaviour
{
    /// <summary>
    /// Transform which defines look direction, usually Camera or look pivot.
    /// </summary>
    [SerializeField, NotNull]
    [Tooltip("Transform which defines look direction, usually Camera or look pivot")]
    [FormerlySerializedAs("m_lookAtSource")]
    private Transform m_lookPivot;

    /// <summary>
    /// Look at speed in degrees per second.
    /// </summary>
    [SerializeField, Tooltip("Look at speed in degrees per second")]
    private float m_angularSpeed = 570f;

    /// <summary>
    /// LookAt global weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("LookAt global weight.\r\nSee Animator.SetLookAtWeight")]
    private float m_weight = 1.0f;

    /// <summary>
    /// LookAt body weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("LookAt body weight.\r\nSee Animator.SetLookAtWeight")]
    private float m_bodyWeight = 0.2f;

    /// <summary>
    /// LookAt head weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("LookAt head weight.\r\nSee Animator.SetLookAtWeight")]
    private float m_headWeight = 0.5f;

    /// <summary>
    /// LookAt eyes weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("LookAt eyes weight.\r\nSee Animator.SetLookAtWeight")]
    private float m_eyesWeight = 0.7f;

    /// <summary>
    /// LookAt clamp weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    [SerializeField, Range(0, 1), Tooltip("LookAt clamp weight.\r\nSee Animator.SetLookAtWeight")]
    private float m_clampWeight = 0.5f;

    /// <summary>
    /// Animator used to apply data to arms.
    /// </summary>
    private Animator m_animator;

    /// <summary>
    /// Direction in local space.
    /// </summary>
    private Vector3 m_localDirection;

    /// <summary>
    /// Direction in world space.
    /// </summary>
    private Vector3 m_worldDirection;

    /// <summary>
    /// Gets transform which defines look direction, usually Camera or look pivot.
    /// </summary>
    public Transform LookPivot => m_lookPivot;

    /// <summary>
    /// Gets look at speed in degrees per second.
    /// </summary>
    public float AngularSpeed => m_angularSpeed;

    /// <summary>
    /// Gets or sets global weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    public float Weight { get => m_weight; set => m_weight = value; }

    /// <summary>
    /// Gets or sets body weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    public float BodyWeight { get => m_bodyWeight; set => m_bodyWeight = value; }

    /// <summary>
    /// Gets or sets head weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    public float HeadWeight { get => m_headWeight; set => m_headWeight = value; }

    /// <summary>
    /// Gets or sets eyes weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    public float EyesWeight { get => m_eyesWeight; set => m_eyesWeight = value; }

    /// <summary>
    /// Gets or sets clamp weight.
    /// <para>See Animator.SetLookAtWeight</para>
    /// </summary>
    public float ClampWeight { get => m_clampWeight; set => m_clampWeight = value; }

    /// <summary>
    /// Gets or sets all bone weights using Unity Vector4.
    /// <para>X - body, Y - head, Z - eyes, W - clamp</para>
    /// </summary>
    public Vector4 BoneWeights
    {
        get => new Vector4(m_bodyWeight, m_headWeight, m_eyesWeight, m_clampWeight);
        set
        {
            m_bodyWeight = value.x;
            m_headWeight = value.y;
            m_eyesWeight = value.z;
            m_clampWeight = value.w;
        }
    }

    /// <summary>
    /// Gets direction in local space.
    /// </summary>
    public Vector3 LocalLookDirection => m_localDirection;

    /// <summary>
    /// Gets direction in world space.
    /// </summary>
    public Vector3 WorldLookDirection => m_worldDirection;

    /// <summary>
    /// Gets or sets vertical angle between environment horizon and direction, so it can be positive or negative. 
    /// </summary>
    [Display(98)]
    public float VerticalAngle
    {
        get => Vector3.SignedAngle(Vector3.forward, m_localDirection, Vector3.right);
        set => m_lookPivot.localRotation = Quaternion.AngleAxis(Mathf.Clamp(value, -89.99f, 89.99f), Vector3.right);
    }

    private void Awake()
    {
        m_animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        m_localDirection = Vector3.forward;
        m_worldDirection = transform.forward;
    }

    private void Update()
    {
        var desiredDirection = transform.InverseTransformDirection(m_lookPivot.transform.forward);
        m_localDirection = Vector3.RotateTowards(m_localDirection, desiredDirection, m_angularSpeed * Mathf.Deg2Rad * Time.deltaTime, 0.0f);
        m_worldDirection = transform.TransformDirection(m_localDirection);
    }

    /// <summary>
    /// Apply data to animator.
    /// </summary>
    private void OnAnimatorIK(int layerIndex)
    {
        m_animator.SetLookAtWeight(m_weight, m_bodyWeight, m_headWeight, m_eyesWeight, m_clampWeight);
        m_animator.SetLookAtPosition(m_animator.transform.position + m_worldDirection * 1000.0f);
    }

    /// <summary>
    /// Sets look direction by vertical angle.
    /// </summary>
    /// <param name="value">Target angle in degrees. Can be positive and negative.</param>
    public void SetVerticalAngle(float value, bool instant)
    {
        VerticalAngle = value;

        if (instant)
        {
            var desiredDirection = transform.InverseTransformDirection(m_lookPivot.transform.forward);
            m_localDirection = desiredDirection;
            m_worldDirection = transform.TransformDirection(m_localDirection);
        }
    }

    /// <summary>
    /// Set default look forward.
    /// </summary>
    [Button]
    private void LookForward()
    {
        m_lookPivot.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Set look up.
    /// </summary>
    [Button]
    private void LookUp()
    {
        m_lookPivot.localRotation = Quaternion.LookRotation(new Vector3(0, 0.99f, 0.01f), new Vector3(0.0f, 0.01f, -0.99f));
    }

    /// <summary>
    /// Set look down.
    /// </summary>
    [Button]
    private void LookDown()
    {
        m_lookPivot.localRotation = Quaternion.LookRotation(new Vector3(0, -0.99f, 0.01f), new Vector3(0.0f, 0.01f, 0.99f));
    }
}
