/*
 * Handles footstep events for navmesh-driven characters. A step counts only when the movement
 * speed reaches the minimum and the minimum interval has passed since the last played step. It
 * then raycasts down from the ground origin for the surface's physics material and lets the
 * AudioMaterialDefinition play a clip for that foot.
 */
using JetBrains.Annotations;
using UnityEngine;

public class NavMeshFootstepsAudio : EventHandlerBehaviour<FootstepEvent>
{
    [Tooltip("Minimum interval in seconds between two footsteps\r\nUseful when animation blending produces two footsteps close to each other")]
    [SerializeField]
    private float m_minimumInterval = 0.2f;

    [Tooltip("Minimum speed required to play footsteps")]
    [SerializeField]
    private float m_minimumSpeed = 0.75f;

    [SerializeField]
    private float m_raycastDistance = 0.2f;

    /// <summary>
    /// -1 sets every layer bit, so all layers are hit.
    /// </summary>
    [SerializeField]
    private LayerMask m_raycastMask = -1;

    [NotNull]
    [SerializeField]
    private Transform m_groundRaycastOrigin;

    [NotNull]
    [SerializeField]
    private AudioMaterialDefinition m_definition;

    [NotNull]
    [SerializeField]
    private AudioSource m_source;

    [NotNull]
    [SerializeField]
    private NavMeshMovement m_movement;

    private TimeOffset m_lastFootstepTime;

    protected override void Reset()
    {
        base.Reset();
        m_source = GetComponentInChildren<AudioSource>();
        m_movement = GetComponentInParent<NavMeshMovement>();
    }

    protected override void OnEvent(FootstepEvent args)
    {
        // Compares squared values to avoid a square root; a minimum speed of 0.75 becomes 0.5625.
        if (m_movement.Velocity.sqrMagnitude >= MathUtil.Square(m_minimumSpeed) &&
            m_lastFootstepTime.Elapsed >= TimeOffset.FromSeconds(m_minimumInterval))
        {
            if (TryGetMaterial(out var material))
            {
                // The time is recorded only when a sound plays, so a missed raycast does not delay
                // the next footstep.
                m_lastFootstepTime = TimeOffset.Now;
                m_definition.Play(args.FootIndex, material, m_source);
            }
        }
    }

    private bool TryGetMaterial(out PhysicsMaterial material)
    {
        // Casts along the object's down axis, ignoring triggers; a collider without a shared
        // material yields null, which GetClips can match with an element whose material is null.
        if (Physics.Raycast(m_groundRaycastOrigin.position, -transform.up, out var hit, m_raycastDistance, m_raycastMask, QueryTriggerInteraction.Ignore))
        {
            material = hit.collider.sharedMaterial;
            return true;
        }

        material = null;
        return false;
    }
}
