/*
 * Moves a projectile without physics. Each FixedUpdate on a live instance casts a ray over the
 * stretch just flown. On the server a hit goes to OnHit and passing the range limit kills it;
 * otherwise position, facing and velocity advance one step, with gravity scaled by
 * m_gravityFactor. Where no server is active neither check runs, and the projectile keeps flying
 * until the death RPC arrives. Gravity factor and velocity reach clients once, in the initial
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Raycast is an especially simple projectile type using plain old raycasting. It does not account for collider thickness and might result in hitting obstacle
/// from further perspective than it would actually happen.
/// </summary>
public class RaycastProjectile : Projectile, IPersistentBehaviourLateLoad<DataProjectile>
{
    [SerializeField] private bool m_ragdollHits = true;
    [SerializeField, Tooltip("How far the raycast travels before it's disabled.\r\nUses multiples of weapon/ammo Range.")]
    private float m_maxRangeMultiplier = 3;
    [SerializeField, Tooltip("Use higher ballistic curve")]
    private bool m_highBallistic;

    private Vector3 m_velocity;
    [Display(30)] public float MaxRange => m_stats.Range * m_maxRangeMultiplier;

    [Display(39)]
    public Vector3 Velocity => m_velocity;

    protected override void FixedUpdate()
    {
        if (IsLive)
        {
            float speed = m_velocity.magnitude;
            float distDelta = speed * Time.fixedDeltaTime;
            // Direction comes from the velocity before this step's gravity is added.
            m_direction = m_velocity / speed;
            // Raycast is performed from previous position to position this frame. However (!) when projectile was initialized, assume it start from last frame
            float prevDist = Math.Min(1, m_distanceTraveled);
            Vector3 prevPos = transform.position - m_direction * prevDist;
            m_distanceTraveled += distDelta;
            // The ray from prevPos gets bounds prevDist and distDelta * 1.05 + prevDist. At 50
            // units/s and 0.02 s, distDelta is 1, so with prevDist 1 the far bound lies 2.05 units
            // from prevPos, 5% past the next position.
            if (NetworkServer.active && HitHelper.RaycastHit(new Ray(prevPos, m_direction), prevDist, distDelta * 1.05f + prevDist, IgnoreRoot,
                m_ragdollHits, out Contact result))
            {
                // A hit leaves the transform where it is for this step.
                OnHit(in result);
            }
            else if (NetworkServer.active && m_distanceTraveled > m_stats.Range * m_maxRangeMultiplier)
            {
                SetDead();
            }
            else
            {
                // Position moves with the old velocity, then gravity updates the velocity for the
                // next step.
                transform.position += m_velocity * Time.fixedDeltaTime;
                transform.rotation = Quaternion.LookRotation(m_velocity.normalized, transform.up);
                m_velocity += Physics.gravity * m_gravityFactor * Time.fixedDeltaTime;
            }
        }
        base.FixedUpdate();
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Only the spawn message carries state; later motion is simulated locally from it.
        if (initialState)
        {
            writer.WriteHalf(m_gravityFactor);
            writer.WriteVector3(m_velocity);
            return true;
        }

        return false;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        if (initialState)
        {
            m_gravityFactor = reader.ReadHalf();
            m_velocity = reader.ReadVector3();
            // Restarts the distance count, so a client's effects turn on by its own travelled
            // distance.
            m_direction = m_velocity.normalized;
            m_distanceTraveled = 0.0f;
            SetLive(true);
        }
    }

    public override void Init(ToolUser source, Weapon weapon, Transform ignoreRoot, in HitStats stats, float gravityFactor, int burstIndex, int projectileIndex, Vector3 velocity, Vector3 angularVelocity)
    {
        if (gravityFactor != 0.0)
        {
            if (Physics.gravity.x != 0 || Physics.gravity.z != 0)
            {
                Debug.LogError("Gravity in different axis than y is not supported by aiming (custom reference frame needs to be calculated)");
            }
        }

        // With no gravity and under 0.1 units/s, distance grows so slowly that the range limit
        // takes very long to reach.
        if (gravityFactor == 0.0f && velocity.sqrMagnitude < 0.1f * 0.1f)
        {
            Debug.LogError("Raycast projectile velocity is very small and gravity does not apply, this might result in very long or infinite projectile lifespan");
        }
        
        base.Init(source, weapon, ignoreRoot, in stats, gravityFactor, burstIndex, projectileIndex, velocity, angularVelocity);
        // Set after base.Init; FixedUpdate moves the projectile by this velocity.
        m_velocity = velocity;
    }

    public override bool Aim(in AmmoStats stats, Vector3 origin, Transform target, Vector3 targetOffset, out Vector3 direction)
    {
        Vector3 targetPos = target != null ? target.TransformPoint(targetOffset) : targetOffset;
        bool aimIsValid = BallisticCurve.CalculateDirection(origin, targetPos, stats.MuzzleVelocity, Physics.gravity.y * stats.GravityFactor, m_highBallistic, out direction, out float _);
        return aimIsValid;
    }

    public override bool HitTest(in AmmoStats stats, Ray aimingRay, Transform hitIgnoreRoot, out float distance, out Contact result)
    {
        // Uses the same extended range as the flight limit.
        bool hit = HitHelper.RaycastHit(aimingRay, stats.Range * m_maxRangeMultiplier, hitIgnoreRoot, false, out distance, out result);
        return hit;
    }
    
    void IPersistentBehaviourBase<DataProjectile>.Save(DataProjectile data)
    {
        Save(data);
        // This type has no angular motion, so only the linear velocity is saved.
        data.LinearVelocity = m_velocity;
    }

    void IPersistentBehaviourLateLoad<DataProjectile>.LateLoad(DataProjectile data)
    {
        // Load calls this type's Init, which restores m_velocity from the saved linear velocity.
        Load(data);
    }
}
