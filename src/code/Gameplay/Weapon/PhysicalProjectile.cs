/*
 * Drives a projectile with a Rigidbody. Init, or data received from the network, hands the
 * starting velocities to ApplyVelocity. Each FixedUpdate on a live body adds any partial gravity,
 * updates direction and travelled distance, and optionally turns the body to face its velocity. On
 * the server it also kills the projectile past the range limit, before the base class updates the
 * effects. Peers exchange the gravity factor plus linear and angular velocity, and saves add both
 * velocities to the base projectile data.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Physical (rigid body) projectile
/// </summary>
public class PhysicalProjectile : Projectile, IPersistentBehaviourLateLoad<DataProjectile>
{
    [NotNull, SerializeField] private Rigidbody m_body;
    [SerializeField, Tooltip("Rotate projectile to match its forward direction to velocity")]
    private bool m_rotateForward;
    [SerializeField, Tooltip("Collision detection mode, overrides rigid body setting")]
    private CollisionDetectionMode m_mode = CollisionDetectionMode.ContinuousDynamic;
    [SerializeField, Tooltip("Maximum angular velocity")]
    private float m_maxAngularVelocity = 7.0f;
    [SerializeField, Tooltip("Use higher ballistic curve")]
    private bool m_highBallistic;
    [SerializeField, Tooltip("How far the projectile can travel before it's disabled.\r\nUses multiples of weapon/ammo Range.")]
    private float m_maxRangeMultiplier = 3; //! Must be positive

    [Display(35)]
    public float MaxRange => m_stats.Range * m_maxRangeMultiplier;

    public Rigidbody Body => m_body;

    [Display(49)] public Vector3 Velocity => m_body.linearVelocity;

    protected override void FixedUpdate()
    {
        if (IsLive)
        {
            // A factor of 1 uses Rigidbody.useGravity, set in ApplyVelocity, and 0 means no
            // gravity, so only other factors add gravity here; 0.5 adds half of Physics.gravity
            // each step while useGravity is off.
            if (m_gravityFactor != 0 && m_gravityFactor != 1)
            {
                m_body.AddForce(Physics.gravity * m_gravityFactor, ForceMode.Acceleration);
            }

            m_direction = m_body.linearVelocity.normalized;
            // Distance grows by speed times the fixed step; 100 units/s at 0.02 s adds 2 units per
            // step.
            m_distanceTraveled += m_body.linearVelocity.magnitude * Time.fixedDeltaTime;
            // Only the server ends the flight for range; SetDead then sends the death RPC so
            // clients follow.
            if (NetworkServer.active && m_distanceTraveled > m_stats.Range * m_maxRangeMultiplier)
            {
                SetDead();
            }

            if (m_rotateForward)
            {
                // Skipped at zero speed, where the velocity has no direction to look along.
                if (m_body.linearVelocity.sqrMagnitude > 0.0f)
                {
                    m_body.rotation = Quaternion.LookRotation(m_body.linearVelocity.normalized, transform.up);
                }
            }
        }
        // Called last so UpdateVisual sees this step's travelled distance.
        base.FixedUpdate();
    }

    /// <summary>
    /// Writes on every call, not only in the initial state; the order gravity factor (half
    /// precision), linear velocity, angular velocity must match OnDeserialize.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        writer.WriteHalf(m_gravityFactor);
        writer.WriteVector3(m_body.linearVelocity);
        writer.WriteVector3(m_body.angularVelocity);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        m_gravityFactor = reader.ReadHalf();
        Vector3 linVelocity = reader.ReadVector3();
        Vector3 angVelocity = reader.ReadVector3();
        // Each received update restarts the distance count, marks the projectile live and
        // reapplies both velocities.
        m_distanceTraveled = 0.0f;
        SetLive(true);
        ApplyVelocity(linVelocity, angVelocity);
    }

    public override void Init(ToolUser source, Weapon weapon, Transform ignoreRoot, in HitStats stats, float gravityFactor, int burstIndex, int projectileIndex, Vector3 velocity, Vector3 angularVelocity)
    {
        // Aim passes only Physics.gravity.y to the ballistic solver, so sideways gravity is logged
        // as an error while the shot still proceeds.
        if (gravityFactor != 0.0f)
        {
            if (Physics.gravity.x != 0 || Physics.gravity.z != 0)
            {
                Debug.LogError("Gravity in different axis than y is not supported by aiming (custom reference frame needs to be calculated)");
            }
        }
        base.Init(source, weapon, ignoreRoot, in stats, gravityFactor, burstIndex, projectileIndex, velocity, angularVelocity);
        // Runs after base.Init, which stored m_gravityFactor and made the body non-kinematic
        // through SetLive; ApplyVelocity depends on both.
        ApplyVelocity(velocity, angularVelocity);
    }

    private void ApplyVelocity(Vector3 linearVelocity, Vector3 angularVelocity)
    {
        m_body.linearVelocity = linearVelocity;
        // The angular limit is set before the torque so the spin added next is clamped by it.
        m_body.maxAngularVelocity = m_maxAngularVelocity;
        // VelocityChange adds the vector straight to the angular velocity, in the body's local
        // axes and regardless of mass.
        m_body.AddRelativeTorque(angularVelocity, ForceMode.VelocityChange);
        m_body.useGravity = m_gravityFactor == 1;
        m_body.collisionDetectionMode = m_mode;
    }

    protected override void SetLive(bool isLive)
    {
        base.SetLive(isLive);
        if (isLive)
        {
            // Leaving kinematic mode before restoring m_mode, and switching to Discrete before
            // becoming kinematic, keeps a continuous mode from being set on a kinematic body.
            m_body.isKinematic = false;
            m_body.collisionDetectionMode = m_mode;
            m_body.detectCollisions = true;
        }
        else
        {
            // Dead projectiles stop colliding and hold still as kinematic bodies while their
            // effects finish.
            m_body.detectCollisions = false;
            m_body.collisionDetectionMode = CollisionDetectionMode.Discrete;
            m_body.isKinematic = true;
        }
    }

    public override bool Aim(in AmmoStats stats, Vector3 origin, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        // Without a target transform, targetOffset is used as a world position.
        Vector3 targetPos = target != null ? target.TransformPoint(targetOffset) : targetOffset;
        // Uses vertical gravity scaled by the ammo's own gravity factor; m_highBallistic asks for
        // the higher arc, and the result reports whether a direction was found.
        bool aimIsValid = BallisticCurve.CalculateDirection(origin, targetPos, stats.MuzzleVelocity, Physics.gravity.y * stats.GravityFactor, m_highBallistic,
            out direction, out float _);
        return aimIsValid;
    }

    public override bool HitTest(in AmmoStats stats, Ray aimingRay, Transform hitIgnoreRoot, out float distance, out Contact result)
    {
        // Uses the same extended range as the flight limit, not the base class's plain
        // stats.Range.
        bool hit = HitHelper.RaycastHit(aimingRay, stats.Range * m_maxRangeMultiplier, hitIgnoreRoot, false, out distance, out result);
        return hit;
    }
    
    void IPersistentBehaviourBase<DataProjectile>.Save(DataProjectile data)
    {
        Save(data);
        // Base Save stores stats, gravity factor, source and distance; the velocities are added
        // here so LateLoad can restart motion.
        data.LinearVelocity = Body.linearVelocity;
        data.AngularVelocity = Body.angularVelocity;
    }

    void IPersistentBehaviourLateLoad<DataProjectile>.LateLoad(DataProjectile data)
    {
        // Load calls the overridden Init, so ApplyVelocity restores the saved velocities before
        // the distance is restored and the object is spawned.
        Load(data);
    }
}
