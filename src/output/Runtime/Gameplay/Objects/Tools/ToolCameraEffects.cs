/*
 * Drives the camera transform from the parent's pose plus a recoil offset and animation effects.
 * Recoil holds target angles in degrees. Each LateUpdate it decays toward zero at
 * RecoilDecreaseSpeed while a damped spring makes m_smoothRecoil follow it. UpdateTransform then
 * adds yaw and pitch recoil to the parent rotation. Player rotation that moves against the
 * remaining recoil is taken out of both the recoil and the pivots.
 */
using System;
using UnityEngine;

/// <summary>
/// Camera transform effects from tool
/// </summary>
public class ToolCameraEffects : MonoBehaviour
{
    [SerializeField] private float m_recoilSpringStrength = 500f;
    [SerializeField] private float m_recoilSpringDamping = 1.3f;
    
    [NotNull] [SerializeField] 
    [Tooltip("Source of horizontal rotation, typically user root")]
    private Transform m_yawPivot;
    
    [NotNull] [SerializeField] 
    [Tooltip("Source of vertical rotation")]
    private Transform m_pitchPivot;
    
    // State
    private QTransform m_animationEffects = QTransform.Identity;
    private float m_recoilDecreaseSpeed;
    private Vector3 m_recoil;
    /// <summary>
    /// Spring-smoothed copy of m_recoil; this is the value UpdateTransform applies, and
    /// m_recoilVelocity is its spring velocity.
    /// </summary>
    private Vector3 m_smoothRecoil;
    private Vector3 m_recoilVelocity;
    /// <summary>
    /// Pivot angles from the previous LateUpdate, after any absorption, used to measure this
    /// frame's input delta.
    /// </summary>
    private Vector3 m_previousRotation;

    // Accessors
    public Transform YawPivot => m_yawPivot;
    public Transform PitchPivot => m_pitchPivot;
    
    public QTransform AnimationEffects
    {
        get => m_animationEffects;
        set
        {
            m_animationEffects = value;
            UpdateTransform();
        }
    }
    
    public float RecoilDecreaseSpeed
    {
        get => m_recoilDecreaseSpeed;
        set => m_recoilDecreaseSpeed = value;
    }
    
    public Vector3 Recoil
    {
        get => m_recoil;
        set => m_recoil = value;
    }
    
    // Behaviour

    private void UpdateTransform()
    {
        var dot = Vector3.Dot(transform.parent.forward, Vector3.up);
        const float dotThreshold = 0.707f;
        // Mathf.Lerp clamps its factor, so pitch recoil applies in full while forward·up is at
        // most 0.707 and fades to zero looking straight up; at a dot of 0.85 the factor is about
        // 0.49.
        var x = Mathf.Lerp(m_smoothRecoil.x, 0f, (dot - dotThreshold) / (1f - dotThreshold));
        
        // Yaw recoil multiplies on the left, so it turns about world up; pitch and roll multiply
        // on the right, about the already-yawed local axes.
        var yawRot = Quaternion.Euler(0, m_smoothRecoil.y, 0) * transform.parent.rotation;
        var pitchRot = yawRot * Quaternion.Euler(x, 0, m_smoothRecoil.z);
        var pitchTransform = new QTransform(transform.parent.position, pitchRot);
        
        QTransform.CalculateWorldTransform(m_animationEffects, pitchTransform).AssignTo(transform);
    }
    
    private void LateUpdate()
    {
        // Store delta rotation of the bone
        Vector2 currentRotation;
        currentRotation.x = m_pitchPivot.localRotation.eulerAngles.x;
        currentRotation.y = m_yawPivot.localRotation.eulerAngles.y;
        
        Vector2 delta;
        delta.x = Mathf.DeltaAngle(m_previousRotation.x, currentRotation.x);
        delta.y = Mathf.DeltaAngle(m_previousRotation.y, currentRotation.y);

        // If rotation delta is positive and we're still recoiling, negate that rotation to avoid jitter
        if (delta.x > 0 && m_recoil.x < 0)
        {
            // Example: recoil.x of -3 and an input delta of 1 give a skippedAngle of 1, which
            // leaves recoil at -2 and turns the pivot back by 1, so the input cancels recoil
            // instead of stacking on it.
            var skippedAngle = Math.Min(delta.x, -m_recoil.x);
            m_recoil.x += skippedAngle;
            m_smoothRecoil.x += skippedAngle;
            
            var euler = m_pitchPivot.localEulerAngles;
            euler.x -= skippedAngle;
            currentRotation.x -= skippedAngle;
            m_pitchPivot.localEulerAngles = euler;
        }

        if (delta.y > 0 && m_recoil.y < 0)
        {
            var skippedAngle = Math.Min(delta.y, -m_recoil.y);
            m_recoil.y += skippedAngle;
            m_smoothRecoil.y += skippedAngle;

            var euler = m_yawPivot.localEulerAngles;
            euler.y -= skippedAngle;
            currentRotation.y -= skippedAngle;
            m_yawPivot.localEulerAngles = euler;
        }
        else if (delta.y < 0 && m_recoil.y > 0)
        {
            var skippedAngle = Math.Min(-delta.y, m_recoil.y);
            m_recoil.y -= skippedAngle;
            m_smoothRecoil.y -= skippedAngle;
            
            var euler = m_yawPivot.localEulerAngles;
            euler.y += skippedAngle;
            currentRotation.y += skippedAngle;
            m_yawPivot.localEulerAngles = euler;
        }
        
        m_previousRotation = currentRotation;

        // Smoothly reduce discrepancy
        m_recoil = Vector3.MoveTowards(m_recoil, default, m_recoilDecreaseSpeed * Time.deltaTime);
        var discrepancy = m_recoil - m_smoothRecoil;
        
        // Velocity grows with the gap to m_recoil and is damped at a rate of sqrt(strength) ×
        // damping, about 29 for the defaults 500 and 1.3.
        m_recoilVelocity += discrepancy * (m_recoilSpringStrength * Time.deltaTime);
        m_recoilVelocity = Vector3.Lerp(m_recoilVelocity, Vector3.zero, 
            MathUtil.Damp(Mathf.Sqrt(m_recoilSpringStrength) * m_recoilSpringDamping, Time.deltaTime));
        m_smoothRecoil += m_recoilVelocity * Time.deltaTime;
        
        UpdateTransform();
    }
}
