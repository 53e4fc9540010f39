/*
 * Tracks weapon spread and camera recoil. IncreaseRecoil grows m_spread by the ammo's bloom up to
 * a cap and adds a randomised kick to the user's ToolCameraEffects.Recoil, clamped to configured
 * bounds. Update lets spread decay toward the current base cone whenever the weapon is not firing.
 * It also halts the camera's recoil recovery while firing and during the minimum burst period.
 * GetAccuracy picks the base cone from aiming, airborne, moving and crouching state, and
 * m_useFirstShot marks the first shot after a pause.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Component that applies recoil on weapon user's camera on shoot.
/// </summary>
public class WeaponRecoil : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Weapon m_weapon;

    /// <summary>
    /// Per-axis bounds on accumulated recoil in degrees: x takes the vertical kick, y the
    /// horizontal, z the roll.
    /// </summary>
    [SerializeField]
    private Vector3 m_minRecoil = new Vector3(-45, -20, -20);

    [SerializeField]
    private Vector3 m_maxRecoil = new Vector3(+45, +45, 20);

    /// <summary>
    /// Also written back to the camera effects in OnDisable, so recovery resumes after the weapon
    /// is put away.
    /// </summary>
    [SerializeField]
    [Tooltip("Recoil decrease speed when not shooting, degrees per second")]
    private float m_decrease = 50f;

    [SerializeField]
    [Tooltip("Spread decrease speed when not shooting, degrees per second")]
    private float m_spreadDecrease = 5f;

    [SerializeField]
    [Tooltip("Optional aiming component, determines when aiming values are used for recoil")]
    private WeaponAiming m_aiming;

    [SerializeField]
    [Tooltip("How much does horizontal recoil influnce z-rotation (roll)")]
    private float m_horizontalRoll;

    /// <summary>
    /// Current spread in degrees; it is raised only by IncreaseRecoil and lowered only while not
    /// shooting.
    /// </summary>
    protected float m_spread;
    private bool m_useFirstShot;
    /// <summary>
    /// Time until which camera recovery stays halted, even if firing has stopped.
    /// </summary>
    private float m_minimumBurstEnd;
    private CharacterActuator m_actuator;
    private PlayerMovement m_movement;
    private ToolCameraEffects m_effects;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0001:Simplify Names")]
    [DisplayPlay("Recoil", "Current recoil in degrees")]
    public Vector3 Recoil => m_effects != null ? m_effects.Recoil : Vector3.zero;

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0001:Simplify Names")]
    [DisplayPlay("Spread", "Current spread in degrees")]
    public float Spread => m_spread;

    private void Reset()
    {
        TryGetComponent(out m_weapon);
    }

    private void OnEnable()
    {
        // The first shot after enabling gets the first-shot multiplier and starts the burst timer.
        m_useFirstShot = true;
        m_effects = m_weapon.User != null ? m_weapon.User.CameraEffects : null;
        m_weapon.User.TryCacheComponentSafe(ref m_actuator);
        m_weapon.User.TryCacheComponentSafe(ref m_movement);
    }

    private void OnDisable()
    {
        // Restore default effect speed of decreasing recoil
        if (m_effects != null)
        {
            m_effects.RecoilDecreaseSpeed = m_decrease;
        }
    }

    private void Update()
    {
        // Reloading counts as not shooting, so spread decays and first-shot re-arms during a
        // reload.
        var isShooting = m_weapon.IsFiring && !m_weapon.IsReloading;
        var isBurstPeriod = Time.time < m_minimumBurstEnd;

        // Decrease spread
        if (!isShooting)
        {
            // Every idle frame re-arms the first shot. Spread then moves toward the base cone, not
            // zero, at m_spreadDecrease deg/s: from 6 to 2 at 5 deg/s takes 0.8 s. It also rises
            // if the base cone grows, for example on jumping.
            m_useFirstShot = true;

            // Make spread decrease gradually with time
            m_spread = Mathf.MoveTowards(m_spread, GetAccuracy(m_weapon.Reloader.LoadedAmmo).Cone, m_spreadDecrease * Time.deltaTime);
        }

        // We always decrease the camera recoil, but if weapon is shooting, we prevent that
        if (m_effects != null)
        {
            // A short tap still holds recovery until MinimumBurstLength has passed since its first
            // shot.
            m_effects.RecoilDecreaseSpeed = (isShooting || isBurstPeriod) ? 0f : m_decrease;
        }

        if (DevSettings.Instance.DebugWeapons)
        {
            var ray = m_weapon.User.AimingRay;

            // Width of the spread cone one unit ahead; 5 degrees gives about 0.087.
            float xRadius = Mathf.Tan(m_spread * Mathf.Deg2Rad);

            Matrix4x4 circle = Matrix4x4.TRS(ray.origin + ray.direction, Quaternion.identity, Vector3.one * xRadius);
            var mat = new Material(Shader.Find("Unlit/Color"));
            Graphics.DrawMesh(BuiltInResources.SphereMesh, circle, mat, 0);
        }
    }

    public struct AccuracyInfo
    {
        /// <summary>
        /// Cone is the base spread, Bloom the growth per shot, and MaxCone the cap.
        /// </summary>
        public float Cone, MaxCone, Bloom;
    }

    public AccuracyInfo GetAccuracy(in AmmoStats stats)
    {
        // Bloom and MaxCone always come from this choice; only Cone is changed below.
        var accuracy = m_aiming != null && m_aiming.IsAiming ? stats.AimAccuracy : stats.HipAccuracy;
        AccuracyInfo info;

        // Start off with still accuracy
        info.Cone = accuracy.Cone;
        info.Bloom = accuracy.Bloom;
        info.MaxCone = accuracy.MaxConeAngle;

        // Without an actuator, the still cone for the aim mode is used.
        if (m_actuator != null)
        {
            // Air
            if (m_actuator.CurrentState.InAir)
            {
                // In the air the hip moving cone is used even while aiming.
                info.Cone = stats.HipAccuracy.ConeMoving;
            }

            // On ground
            else
            {
                // Movement counts above a squared speed of 0.01, i.e. faster than 0.1 units per
                // second.
                var actuatorResults = m_actuator.LastResults;

                // Moving
                if (actuatorResults.EffectiveVelocity.sqrMagnitude > 0.01f)
                {
                    info.Cone = m_movement != null && m_movement.IsCrouching ? accuracy.ConeCrouchMoving : accuracy.ConeMoving;
                }

                // Standing
                else
                {
                    info.Cone = m_movement != null && m_movement.IsCrouching ? accuracy.ConeCrouch : accuracy.Cone;
                }
            }
        }

        return info;
    }

    public virtual void IncreaseRecoil(in AmmoStats stats, out float spread)
    {
        // Increase the spread on world-space ray, based on ammo stats
        var accuracy = GetAccuracy(stats);
        // Spread first rises to the base cone, then adds bloom and is capped. With spread 1, Cone
        // 2, Bloom 0.5 and MaxCone 4, this gives 2.5, then 3.0, and stops at 4.
        m_spread = Mathf.Min(Mathf.Max(m_spread, accuracy.Cone) + accuracy.Bloom, accuracy.MaxCone);

        // Return the spread angle
        spread = m_spread;

        if (m_effects != null)
        {
            // Get recoil along old direction
            var lastRecoil = m_effects.Recoil;
            var averageAngle = (stats.Recoil.AngleMinMax.x + stats.Recoil.AngleMinMax.y) * 0.5f;
            // The previous recoil's horizontal part, measured after rotating by the average sway
            // angle.
            var lastHorizontal = lastRecoil.GetXY().Rotate(averageAngle).y;

            float horizontal;
            // Past half the tolerance on either side, a fixed horizontal kick is chosen; within
            // the band it is a coin flip. With tolerance 4, a value of 3 picks HorizontalMinMax.x
            // and -3 picks .y.
            if (lastHorizontal > stats.Recoil.HorizontalTolerance / 2)
            {
                horizontal = stats.Recoil.HorizontalMinMax.x;
            }
            else if (lastHorizontal < -stats.Recoil.HorizontalTolerance / 2)
            {
                horizontal = stats.Recoil.HorizontalMinMax.y;
            }
            else
            {
                horizontal = UnityEngine.Random.value > 0.5f ? stats.Recoil.HorizontalMinMax.y : stats.Recoil.HorizontalMinMax.x;
            }
            // A random sway angle from the range; it rotates the kick below.
            var angle = Mathf.Lerp(stats.Recoil.AngleMinMax.x, stats.Recoil.AngleMinMax.y, UnityEngine.Random.value);
            var firstShot = m_useFirstShot ? stats.Recoil.FirstShotMultiplier : 1;

            // Calculate weapon recoil by swaying the shot by angle, with compensated vertical to take angle into account
            var recoil = new Vector2(-stats.Recoil.Vertical * firstShot, horizontal);
            // The vertical kick is negated on x and the first-shot multiplier applies to it alone,
            // before both parts are rotated by the sway angle.
            recoil = recoil.Rotate(-angle);

            var roll = horizontal * m_horizontalRoll;

            // The new kick is added to the existing recoil, so shots accumulate until the clamp
            // bounds.
            m_effects.Recoil = (lastRecoil + new Vector3(recoil.x, recoil.y, roll)).Clamp(m_minRecoil, m_maxRecoil);

            // Start burst timer
            if (m_useFirstShot)
            {
                // Only the first shot of a burst sets the timer, so holding fire does not extend
                // it.
                m_minimumBurstEnd = Time.time + stats.Recoil.MinimumBurstLength;
            }
        }

        // Cleared even when there are no camera effects, so the multiplier is not saved for later.
        m_useFirstShot = false;
    }
}
