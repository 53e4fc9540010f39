/*
 * Turns a drone toward its target or along its NavMesh path and fires its weapon while the target
 * is in the line of fire. Each Update, Aim gives the look direction and sets the weapon's aim
 * point. The drone then turns at the agent's angular speed, and UpdateShooting switches firing
 * from trigger readiness and a throttled raycast.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

public class DroneMovement : MonoBehaviour
{
    [NotNull, SerializeField] private Transform m_drone;
    [NotNull, SerializeField] private NavMeshAgent m_agent;
    [NotNull, SerializeField] private NavMeshMovement m_movement;
    [NotNull, SerializeField] private Weapon m_weapon;
    [SerializeField] private Vector3 m_targetOffset;

    public NavMeshMovement Movement => m_movement;

    public Vector3 Destination
    {
        get => m_destination;
        // Each assignment also re-enables the movement component and resumes it, so a paused drone
        // moves again.
        set
        {
            m_destination = value;
            m_movement.SetDestination(Destination);

            if (!m_movement.enabled)
                m_movement.enabled = true;

            m_movement.Continue();
        }
    }

    public Transform Target
    {
        get => m_targetTransform;
        set
        {
            m_targetTransform = value;
            // Caches the target's Target component, which Aim passes to GetAimPoint.
            m_targetTransform.TryCacheComponentSafe<Target>(ref m_target);
        }
    }
    public bool IsMoving => m_movement.IsMoving;

    void OnDisable()
    {
        m_weapon.IsFiring = false;
    }

    void Update()
    {
        var aimDirection = Aim();

        if (m_agent.enabled && !m_movement.IsPaused)
        {
            // A zero aim direction would give a degenerate look rotation, so the drone keeps its
            // current forward instead.
            var rotation = Quaternion.LookRotation(aimDirection != Vector3.zero ? aimDirection : m_drone.forward, Vector3.up);
            m_drone.transform.rotation = UpdateRotation(m_drone.transform.rotation, rotation);
        }

        UpdateShooting();
    }

    Vector3 Aim()
    {
        if (m_targetTransform != null)
        {
            Vector3 target = m_targetTransform.gameObject.GetAimPoint(m_target);
            Vector3 diff = target - m_drone.position;
            Vector3 dir = diff.normalized;
            // The weapon gets an aim point only when the drone faces the target within about 5.7
            // degrees, since the cosine of 5.7 degrees is about 0.995.
            m_weapon.User.AimTarget = Vector3.Dot(m_drone.transform.forward, dir) > 0.995f ? target : (Vector3?)null;
            return dir;
        }
        else
        {
            // Without a target the drone looks at the next path corner, lifted by the agent's base
            // offset and flattened to the horizontal plane.
            Vector3 dir = m_agent.steeringTarget + m_agent.baseOffset * Vector3.up - m_agent.transform.position;
            m_weapon.User.AimTarget = null;
            return new Vector3(dir.x, 0, dir.z).normalized;
        }
    }

    void UpdateShooting()
    {
        if (Target != null && CanShoot())
            m_weapon.IsFiring = true;
        else
            m_weapon.IsFiring = false;
    }

    bool CanShoot()
    {
        if (m_weapon.Trigger.IsReady == false)
            return false;

        return HitTest();
    }

    int m_raycastCounter = 0;
    bool m_hitTestCache;

    bool HitTest()
    {
        // Raycasts on calls 0, 10, 20 and so on, and reuses the cached result in between.
        if (m_raycastCounter++ % 10 == 0)
        {
            var hit = m_weapon.HitTest(out Vector3 point, out Vector3 direction);
            m_hitTestCache = hit != null && hit.transform.IsChildOf(Target);
        }

        return m_hitTestCache;
    }

    Quaternion UpdateRotation(Quaternion oldRotation, Quaternion newRotation)
    {
        float angle = Mathf.Max(Quaternion.Angle(oldRotation, newRotation), 0.0001f);
        // The fraction angularSpeed / angle * deltaTime turns the drone by about angularSpeed *
        // deltaTime degrees. For example, 120 deg/s, a 60 degree gap and 0.016 s give t = 0.032,
        // about 1.9 degrees. The 0.0001 floor on the angle avoids dividing by zero.
        newRotation = Quaternion.Slerp(oldRotation, newRotation, m_agent.angularSpeed / angle * Time.deltaTime);
        return newRotation;
    }

    Vector3 m_destination;
    Transform m_targetTransform;
    Target m_target;
}
