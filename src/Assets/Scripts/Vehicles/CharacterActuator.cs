/*
 * Drives a CharacterController one fixed step at a time from velocity, jump and crouch inputs.
 * Simulate stores the inputs, resizes the controller and capsule for crouching and finds the
 * ground under the character. It turns input into a move velocity along the ground, then applies
 * jumping, gravity, sticking to the ground or sliding down slopes steeper than the slope limit.
 * State carries vertical speed and the air and slide flags between steps, while Results hold this
 * step's outputs. After the move AfterMovement is raised so other components can react to the new
 * position.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public class CharacterActuator : MonoBehaviour
{
    [Serializable]
    public struct Constants
    {
        public float JumpSpeed;
        public float StickToGroupSpeed;
        public float GravityMultiplier;
        public float Height;
        public float CenterOffset;
        public float CrouchHeight;
        public float CrouchSpeed;
    }

    [Serializable]
    public struct Inputs
    {
        public Vector2 Velocity;
        public bool Jump;
        public bool Crouch;
        public bool Sprint;
    }

    [Serializable]
    public struct Results
    {
        public Vector3 GroundNormal;
        public Collider GroundCollider;
        public CollisionFlags CollisionFlags;
        public Vector2 InputVelocity;
        public Vector3 MoveVelocity;
        public Vector3 EffectiveVelocity;
    }

    [Serializable]
    public struct State
    {
        public bool InAir;
        public bool Crouching;
        public bool Sliding;
        public float VerticalSpeed;
    }

    /// <summary>
    /// Raised at the end of each simulation step, after the controller has moved.
    /// </summary>
    public event Action AfterMovement;

    [NotNull] [SerializeField] private CharacterController m_controller;
    [NotNull] [SerializeField] private CapsuleCollider m_collider;

    /// <summary>
    /// CenterOffset is left at zero, which puts the capsule bottom at the transform position.
    /// </summary>
    [SerializeField] private Constants m_constants = new()
    {
        JumpSpeed = 8.0f,
        StickToGroupSpeed = 10.0f,
        GravityMultiplier = 1.75f,
        Height = 1.75f,
        CrouchHeight = 1.0f,
        CrouchSpeed = 5.0f
    };

    private PhysicsScene m_physics;
    /// <summary>
    /// Holds every layer that the object's layer collides with in the layer collision matrix; the
    /// ground and step queries use it.
    /// </summary>
    private LayerMask m_collisionMask;
    /// <summary>
    /// Compared with the current parent on each step to detect reparenting.
    /// </summary>
    private Transform m_lastParent;

    private Inputs m_inputs;
    private State m_state;
    private Results m_results;

    public CharacterController Controller => m_controller;

    public State CurrentState
    {
        get => m_state;
        set => m_state = value;
    }

    public Inputs LastInputs => m_inputs;

    public Results LastResults
    {
        get => m_results;
        set => m_results = value;
    }

    public Constants CurrentConstants => m_constants;

    public bool CurrentStateInAir
    {
        get => m_state.InAir;
        set => m_state.InAir = value;
    }

    [Display(109)] private Vector2 InputVelocity => m_inputs.Velocity;

    [Display(112)] private bool InputJump => m_inputs.Jump;

    [Display(115)] private bool StateInAir => m_state.InAir;

    [Display(118)] private float StateVerticalSpeed => m_state.VerticalSpeed;

    [Display(121)] private float Slope => CalculateSlope(m_results.GroundNormal);

    [Display(124)] private Vector3 MoveVelocity => m_results.MoveVelocity;

    [Display(127)] public CollisionFlags CollisionFlags => m_results.CollisionFlags;

    [Display(130)] public Collider Ground => m_results.GroundCollider;

    [Display(133)] private Vector3 ControllerVelocity => m_controller.velocity;

    [Display(136)] private bool EnableOverlapRecovery => m_controller.enableOverlapRecovery;

    [Display(139)] private bool Sliding => m_state.Sliding;

    [Display(142)] private bool SlideJumpAvailable => Sliding && CanSlideJump(m_state.VerticalSpeed);

    private void Awake()
    {
        m_physics = gameObject.scene.GetPhysicsScene();

        m_collisionMask = 0;
        for (int i = 0; i < 32; ++i)
        {
            if (!Physics.GetIgnoreLayerCollision(gameObject.layer, i))
            {
                m_collisionMask |= 1 << i;
            }
        }
    }

    private void OnEnable()
    {
        // Forgetting the last parent makes the first Simulate after enabling count as a parent
        // change, unless the object has no parent.
        m_state = new State();
        m_lastParent = null;
    }

    private void OnDisable()
    {
        // Clearing state and results keeps stale ground data from being reported while disabled.
        m_state = new State();
        m_results = new Results();
    }

    private static float CalculateSlope(Vector3 surfaceNormal)
    {
        return Vector3.Angle(Vector3.up, surfaceNormal);
    }

    /// <summary>
    /// Returns false when a step-sized obstacle lies ahead in the horizontal velocity direction,
    /// that is, when a ray at low height hits but a ray at 1.15 × stepOffset does not. checkHeight
    /// is where a surface tilted at slopeLimit touches the bottom sphere: radius 0.5 and slopeLimit
    /// 45 give 0.5 × (1 − 0.707) ≈ 0.15.
    /// </summary>
    private bool StepCheck()
    {
        float checkHeight = m_controller.radius * (1.0f - Mathf.Cos(m_controller.slopeLimit * Mathf.PI / 180.0f));
        Vector3 controllerPos = transform.position;
        Vector3 checkDir = new Vector3(m_controller.velocity.x, 0, m_controller.velocity.z).normalized;
        float checkLen = m_controller.radius + m_controller.skinWidth;
        if (m_physics.Raycast(controllerPos + Vector3.up * checkHeight, checkDir, out var hit, checkLen, m_collisionMask) &&
            !m_physics.Raycast(controllerPos + Vector3.up * (m_controller.stepOffset * 1.15f), checkDir, out var _,
                checkLen, m_collisionMask))
        {
            return false;
        }

        return true;
    }

    public Vector3 CalculateNormal(out Collider groundCollider)
    {
        // A sphere of controller radius is cast down from mid-height for half the height. Ground
        // is reported only if StepCheck also passes; otherwise, or when nothing is hit, the normal
        // is zero and the collider null.
        if (m_physics.SphereCast(transform.position + Vector3.up * m_controller.height / 2.0f, m_controller.radius, Vector3.down, out var hit, m_controller.height / 2.0f, m_collisionMask, QueryTriggerInteraction.Ignore))
        {
            if (StepCheck())
            {
                groundCollider = hit.collider;
                return hit.normal;
            }
        }

        groundCollider = null;
        return Vector3.zero;
    }

    public void ResetController()
    {
        // Toggling enabled re-initialises the controller; a disabled controller is left untouched.
        if (m_controller.enabled)
        {
            m_controller.enabled = false;
            m_controller.enabled = true;
        }
    }

    public bool Simulate(Vector2 inputVelocity, bool jump, bool crouch, bool sprint)
    {
        m_inputs.Velocity = inputVelocity;
        m_inputs.Jump = jump;
        m_inputs.Crouch = crouch;
        m_inputs.Sprint = sprint;

        bool simulate = true;
        // On the step where the parent changed, the controller is reset and false is returned; the
        // movement step below still runs either way.
        if (m_lastParent != transform.parent)
        {
            m_lastParent = transform.parent;

            m_controller.enabled = false;
            m_controller.enabled = true;

            // Skip simulation to valuate new conditions
            simulate = false;
        }

        Simulate(m_constants, m_inputs, ref m_state, out m_results);
        return simulate;
    }

    private void Simulate(
        in Constants constants,
        in Inputs inputs,
        ref State state,
        out Results results)
    {
        // Crouching holds while the input asks for it or while something blocks standing up after
        // a crouch.
        state.Crouching = inputs.Crouch || IsCrouchForced();
        UpdateHeight(state.Crouching);

        results.GroundNormal = CalculateNormal(out results.GroundCollider);
        results.InputVelocity = inputs.Velocity;
        results.MoveVelocity = transform.forward * inputs.Velocity.y + transform.right * inputs.Velocity.x;

        // With the ground normal we can align the move velocity so we don't jump on slopes
        Vector3 groundMoveVelocity = Vector3.ProjectOnPlane(results.MoveVelocity, results.GroundNormal).normalized;
        // The projected direction is rescaled to the input magnitude so slopes do not slow
        // movement: input (0, 1) moves at speed 1 along the ground plane.
        results.MoveVelocity = groundMoveVelocity * inputs.Velocity.magnitude;

        bool sliding = IsSliding(results.GroundNormal);

        // Handler for in air
        if (state.InAir)
        {
            // Apply gravity to the speed
            state.VerticalSpeed -= Physics.gravity.magnitude * constants.GravityMultiplier * Time.fixedDeltaTime;
            // With gravity 9.81, multiplier 1.75 and a 0.02 fixed step, vertical speed drops by
            // about 0.34 per step.
            results.MoveVelocity.y = state.VerticalSpeed;
        }
        else
        {
            // On the ground, jumping is blocked while sliding unless the stored vertical speed is
            // near zero.
            if (inputs.Jump && ((!sliding) || CanSlideJump(state.VerticalSpeed)))
            {
                // Apply jump speed
                state.VerticalSpeed = constants.JumpSpeed;
                results.MoveVelocity.y = state.VerticalSpeed;
            }
            else
            {
                if (!sliding)
                {
                    state.VerticalSpeed = 0;
                    // Vertical speed is reset, and a constant downward push keeps the controller
                    // grounded over bumps and down slopes.
                    results.MoveVelocity.y = -constants.StickToGroupSpeed;
                }
                else
                {
                    // right runs horizontally across the slope, and downhill lies in the slope
                    // plane perpendicular to it.
                    Vector3 right = Vector3.Cross(results.GroundNormal, Vector3.up).normalized;
                    Vector3 downhill = -Vector3.Cross(results.GroundNormal, right).normalized;

                    Vector3 horizontalMove = results.MoveVelocity;
                    if (state.Sliding)
                    {
                        // Undoes the × 0.2 applied to the stored speed at the end of the previous
                        // sliding step.
                        state.VerticalSpeed /= 0.2f;
                    }

                    state.VerticalSpeed -= Physics.gravity.magnitude * constants.GravityMultiplier * Time.fixedDeltaTime;
                    state.VerticalSpeed = Mathf.Min(state.VerticalSpeed, 0.0f);
                    // Dividing by the downhill vector's negative y makes the vertical part of the
                    // slide equal VerticalSpeed, while the horizontal part follows the slope; the
                    // clamp above keeps the slide from going uphill.
                    results.MoveVelocity = downhill * state.VerticalSpeed / Vector3.Dot(Vector3.up, downhill);
                    results.MoveVelocity.y -= constants.StickToGroupSpeed;

                    // Only the input component across the slope is kept, so sideways steering
                    // survives while sliding.
                    results.MoveVelocity += right * Vector3.Dot(horizontalMove, right);
                }
            }
        }

        Vector3 previousPosition = transform.position;
        results.CollisionFlags = m_controller.Move(results.MoveVelocity * Time.fixedDeltaTime);
        // Measured from the actual displacement, so it reflects collisions; it becomes the next
        // grounded vertical speed.
        results.EffectiveVelocity = (transform.position - previousPosition) / Time.fixedDeltaTime;
        
        state.InAir = !m_controller.isGrounded;
        state.Sliding = sliding;

        if (!state.InAir)
        {
            state.VerticalSpeed = results.EffectiveVelocity.y;
        }

        if (state.Sliding)
        {
            // Stored scaled down while sliding, and CanSlideJump tests this stored value, so a
            // slide jump needs an actual vertical speed below 0.05 (0.05 × 0.2 = 0.01).
            state.VerticalSpeed *= 0.2f;
        }

        AfterMovement?.Invoke();
    }

    private void UpdateHeight(bool isCrouching)
    {
        // The controller height eases toward the target at CrouchSpeed per second: 5 × 0.02 = 0.1
        // per step, so going from 1.75 to 1.0 takes eight steps. Its center keeps the bottom at
        // CenterOffset.
        float height = isCrouching ? m_constants.CrouchHeight : m_constants.Height;
        if (m_controller.height != height)
        {
            m_controller.height = Mathf.MoveTowards(m_controller.height, height, m_constants.CrouchSpeed * Time.fixedDeltaTime);
            m_controller.center = new Vector3(0.0f, m_controller.height * 0.5f + m_constants.CenterOffset, 0.0f);
        }

        // The capsule collider snaps to the target height at once, unlike the controller.
        if (m_collider.height != height)
        {
            m_collider.height = height;
            m_collider.center = new Vector3(0.0f, m_collider.height  * 0.5f + m_constants.CenterOffset, 0.0f);
        }
    }
    
    private bool CanSlideJump(float verticalSpeed)
    {
        return Math.Abs(verticalSpeed) < 0.01f;
    }

    private bool IsSliding(Vector3 groundNormal)
    {
        return CalculateSlope(groundNormal) > m_controller.slopeLimit;
    }

    private bool IsCrouchForced()
    {
        // Is forced to crouch when controller height is unexpectedly small
        if (m_controller.height < m_constants.Height - 0.0001f)
        {
            // Builds this collider's layer collision mask and limits it to physical objects. Any
            // overlapping collider that is not on these objects and whose collision is not ignored
            // forces crouching.
            int layer = m_collider.gameObject.layer;
            int mask = 0;
            for (int i = 0; i < 32; ++i)
            {
                if (!Physics.GetIgnoreLayerCollision(layer, i))
                {
                    mask |= 1 << i;
                }
            }
            CalculateStandUpCheckCapsule(out Vector3 bottom, out Vector3 top, out float radius);
            using (var colliders = m_physics.OverlapCapsule(bottom, top, radius, 16, mask & Layers.MaskPhysicalObject, QueryTriggerInteraction.Ignore))
            {
                foreach (Collider collider in colliders)
                {
                    if (ReferenceEquals(collider.gameObject, m_collider.gameObject) == false &&
                        ReferenceEquals(collider.gameObject, gameObject) == false &&
                        Physics.GetIgnoreCollision(collider, m_collider) == false)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    private void CalculateStandUpCheckCapsule(out Vector3 bottom, out Vector3 top, out float radius)
    {
        // The capsule spans the space between the crouched and the standing head: with Height
        // 1.75, CrouchHeight 1.0, radius 0.5 and no offset, the top center is at 1.26, the bottom
        // center is 0.26 lower at 1.0, and the radius is reduced to 0.49.
        radius = m_collider.radius;
        var diff = Mathf.Max(0.0f,
            m_constants.Height - m_constants.CrouchHeight - radius + 0.01f);
         
        top = transform.position + transform.up * (m_constants.Height - radius + m_constants.CenterOffset + 0.01f);
        bottom = top - transform.up * diff;
        radius = radius - 0.01f;
    }

    private void OnDrawGizmosSelected()
    {
        // Draws the controller radius at the base and the stand-up check capsule in magenta.
        Gizmos.DrawWireSphere(transform.position, m_controller.radius);
        CalculateStandUpCheckCapsule(out Vector3 bottom, out Vector3 top, out float radius);
        Gizmos.color = Color.magenta;
        GizmoExtension.DrawCapsule(bottom, top, radius);
    }

    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Apply some forces to controller objects, something we cannot do with normal CharacterController
        Rigidbody attachedRigidbody = hit.collider.attachedRigidbody;
        // Pushes non-kinematic bodies with an impulse of 0.1 × controller velocity at the contact
        // point, unless the last flags are exactly Below. Because Move fills results through
        // m_results, during Move these flags still come from the previous step.
        if (m_results.CollisionFlags != CollisionFlags.Below &&
            attachedRigidbody != null &&
            !attachedRigidbody.isKinematic)
        {
            attachedRigidbody.AddForceAtPosition(m_controller.velocity * 0.1f, hit.point, ForceMode.Impulse);
        }
    }
}
