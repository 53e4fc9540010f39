/*
 * Each LateUpdate in first person, moves the motion-effects transform so the aim point shifts
 * toward m_offset in that transform's local space, scaled by the weapon aiming interpolator.
 * OnEnable copies the current aiming state into the weapon's Aim animator flag.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Animates Tool view-space position (shifts the tool so that specific point sits right above the aim point)
/// </summary>
public class ToolAimCorrection : MonoBehaviour
{
    [Header("Runtime data")]
    [NotNull]
    [SerializeField] private Tool m_tool;
    [NotNull]
    [SerializeField] private WeaponAiming m_aiming;
    [NotNull] [SerializeField] [Tooltip("Point at which the camera should sit when aiming")] 
    private Transform m_aimPoint;
    [NotNull]
    [SerializeField, FormerlySerializedAs("m_animatedRoot")] 
    private Transform m_motionEffects;
    [NotNull]
    [SerializeField] private string m_layerName = "Aim";
    [NotNull]
    [SerializeField] private string m_stateName = "Aim";
    [SerializeField] private Vector3 m_offset;
    
    [Header("Editor data")]
    [NotNull]
    [SerializeField] private Transform m_firstPersonPivot;
    [NotNull]
    [SerializeField] private Animator m_animator;
    [SerializeField] private Vector3 m_targetAimPos;
    
    [DisplayPlay]
    public float Interpolator => m_aiming.AimInterpolator;
    
    private void OnEnable()
    {
        m_aiming.Weapon.SetAnimatorBool(AnimatorHash.Aim, m_aiming.IsAiming);
    }
    
    private void LateUpdate()
    {
        if (m_tool.User.IsFirstPerson)
        {
            Vector3 actualShift = m_motionEffects.InverseTransformPoint(m_aimPoint.position);
            // The correction is added to localPosition and weighted by AimInterpolator: with the
            // aim point measured at (0.02, -0.05, 0.3), m_offset zero and an interpolator of 0.5,
            // localPosition moves by (-0.01, 0.025, -0.15).
            m_motionEffects.localPosition += (m_offset - actualShift) * m_aiming.AimInterpolator;
        }
    }
}
