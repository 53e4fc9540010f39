/*
 * Simulates one character's movement in fixed steps from accumulated PlayerInputData. SetInput and
 * SetToolInput fill m_input between steps, and a routine started in OnEnable runs AfterFixedUpdate
 * after each physics step to call StepSimulation. Simulate sets the look, then moves by forced
 * velocity, by ladder or by the actuator, in that priority, and packs the result into a
 * PlayerMovementState that SetState can write back. On the owning client, Update simulates pending
 * input early and blends the view toward it; AfterFixedUpdate then rewinds and replays that input
 * so both reach the same state.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerMovement : NetworkPlayerTransform<PlayerInputData, PlayerMovementState> {
    [SerializeField] private float m_crouchSpeed               = 2;
    [SerializeField] private float m_runSpeed                  = 4.2f;
    [SerializeField] private float m_sprintSpeed               = 7.5f;

    [SerializeField, Tooltip("Climb speed in m/s")]
    private float m_ladderSpeed                                = 7;

    [SerializeField, Range(0F, 1f), Tooltip("How much speed is use for side movement")]
    private float m_ladderSideSpeedRatio                       = 0.4f;

    [SerializeField, Tooltip("The coeficient of kinetic friction which is applied when character is moving on the ground to slow down (using velocity) -> represents g * m * c (g  -> gravity, m -> mass, c -> kinetic friction coeficient)")]
    private float m_kineticFrictionCoeficient                  = 0.5f;

    [SerializeField, Tooltip("The drag which is applied when character is moving to slow down (using velocity) -> this should represent p * c * A (p -> density of the environment, c -> drag coeficient, A -> reference Area)")]
    private float m_dragCoeficient                             = 0.2f;

    [SerializeField, Tooltip("The speed of the player while he is being affected by velocity")]
    private float m_playerMovementSpeedDuringForcedMovement    = 0.2f;

    [SerializeField, Tooltip("The magnitude when the velocity becomes irelevant. (Working with just x and z directions. Y is constant when grounded)")]
    private float m_forcedVelocityMagnitudeThreshold = 0.5f;

    [NotNull]
    [SerializeField]
    private InteriorBehaviour m_interiorBehaviour;

    [NotNull]
    [SerializeField]
    private Transform m_pitchPivot;

    [NotNull]
    [SerializeField]
    private CharacterActuator m_actuator;

    [NotNull]
    [SerializeField]
    private ToolInput m_toolInput;

    [NotNull]
    [SerializeField]
    private Stamina m_stamina;

    [NotNull]
    [SerializeField]
    private MovementModifierStack m_modifiers;

    /// <summary>
    /// Held values are overwritten on each call. Jump, Reload, NextAmmo and PrevAmmo are ORed in
    /// and cleared only after a step has used them, so a short press between two steps is kept.
    /// </summary>
    private PlayerInputData m_input;
    private bool m_isSprinting;
    private bool m_isCrouching;
    private bool m_onLadder;
    private Collider m_ladder;
    /// <summary>
    /// Set when the controller was moved outside normal actuator movement or the actuator returned
    /// false; Update then drops the ladder reference and clears the flag.
    /// </summary>
    private bool m_controllerReset;
    private Vector2 m_ladderVelocity;

    //Note: Client specific non network variables
    private double m_lastFixedUpdateTime;
    /// <summary>
    /// True from the frame where Update simulated ahead until the next AfterFixedUpdate replays
    /// that input.
    /// </summary>
    private bool m_interpolating;
    /// <summary>
    /// Together with m_lastLocalPosition, this is the last shown or simulated position that
    /// HasTeleported checks against.
    /// </summary>
    private NetworkIdentity m_lastParent;
    private Vector3 m_lastLocalPosition;
    /// <summary>
    /// The input snapshot the look-ahead used, and the state it produced, which Update blends
    /// toward.
    /// </summary>
    private PlayerInputData m_interpolationInput;
    private PlayerMovementState m_interpolationTargetState;
    private RoutineRun m_afterFixedUpdate;

    private Vector3 m_currentForcedVelocity = Vector3.zero;
    /// <summary>
    /// Pushes from ApplyVelocity collect here until the next forced-velocity step adds them in.
    /// </summary>
    private Vector3 m_newForcedVelocity = Vector3.zero;

    /// <summary>
    /// Base speed times the movement modifier and the global multiplier, e.g. 4.2 × 1.5 × 1 = 6.3.
    /// </summary>
    public float RunSpeed {
        get {
            return m_runSpeed * m_modifiers.Stats.RunModifier * DevSettings.Instance.CharacterSpeed;
        }
    }

    public float CrouchSpeed {
        get {
            return m_crouchSpeed * m_modifiers.Stats.CrouchModifier * DevSettings.Instance.CharacterSpeed;
        }
    }

    public float SprintSpeed {
        get {
            return m_sprintSpeed * m_modifiers.Stats.SprintModifier * DevSettings.Instance.CharacterSpeed;
        }
    }

    public bool IsSprinting => m_isSprinting;
    public bool IsCrouching => m_isCrouching;
    public bool IsOnLadder => m_onLadder;

    [DisplayPlay(107)]
    public Vector2 MoveInput => m_input.Movement;

    /// <summary>
    /// Squared so it can be compared directly with the horizontal squared length in
    /// SimulateForcedVelocity.
    /// </summary>
    public float ForcedVelocitySquaredMagnitudeThreshold {
        get {
            return m_forcedVelocityMagnitudeThreshold * m_forcedVelocityMagnitudeThreshold;
        }
    }

    [DisplayPlay(121)]
    public Vector2 LadderVelocity => m_ladderVelocity;

    [DisplayPlay(127)]
    public float LadderDistance {
        get {
            if (m_ladder != null) {
                return m_ladder.DistanceTo(m_actuator.Controller.transform.TransformPoint(m_actuator.Controller.center));
            }
            return -1;
        }
    }

    public Vector2 PitchYaw {
        get {
            // Pitch comes from the pivot's local X and yaw from this transform's local Y, both as
            // Unity euler angles.
            return new Vector2(m_pitchPivot.localEulerAngles.x, transform.localEulerAngles.y);
        }
        set {
            SetPlayerRotation(value);
        }
    }

    /// <summary>
    /// Strips roll and tilt from the root so that it only yaws, while pitch lives on the pivot
    /// alone.
    /// </summary>
    private void SetPlayerRotation(Vector2 pitchYaw) {
        //Remove X&Z rotation
        transform.eulerAngles = Vector3.Scale(transform.eulerAngles, new Vector3(0, 1, 0));
        m_pitchPivot.SetLocalRotationX(pitchYaw.x);
        transform.SetLocalRotationY(pitchYaw.y);
    }

    protected override PlayerInputData CurrentInput => m_input;

    public CharacterActuator Actuator => m_actuator;

    /// <summary>
    /// Editor reset fills these three from this object; the pivot, interior and tool references
    /// must still be assigned by hand.
    /// </summary>
    private void Reset() {
        m_actuator  = GetComponent<CharacterActuator>();
        m_stamina   = GetComponent<Stamina>();
        m_modifiers = GetComponent<MovementModifierStack>();
    }

    private void Awake() {
        // Created once, so that OnEnable and OnDisable restart and stop the same routine.
        m_afterFixedUpdate = new RoutineRun(this, AfterFixedUpdate);
    }

    protected override void OnEnable() {
        base.OnEnable();
        // Discards any pushes queued before the component was enabled.
        m_newForcedVelocity = Vector3.zero;

        m_afterFixedUpdate.Restart();
    }

    protected override void OnDisable() {
        m_afterFixedUpdate.Stop();
        m_ladder                = null;
        m_currentForcedVelocity = Vector3.zero;
        m_newForcedVelocity     = Vector3.zero;
        m_interpolating         = false;

        base.OnDisable();
    }

    //Used by the CharacterActuator to detect if on a ladder
    //Trigger is on a ladder box
    public void OnTriggerEnter(Collider other) {
        // Only the first ladder trigger entered is kept; an overlapping ladder is ignored until
        // this one is exited or cleared.
        if (other.gameObject.CompareTag("Ladder") && m_ladder == null) {
            m_ladder = other;
        }
    }

    public void OnTriggerExit(Collider other) {
        if (m_ladder == other) {
            m_ladder = null;
        }
    }

    //Do not include in FixedUpdate as it depends on Time.deltaTime,
    //which is not constant in FixedUpdate and breaks client speed hack detection
    private void Update() {
        //Update camera based on interpolation if locally simulating movement
        if (netIdentity.hasAuthority && !DevSettings.Instance.DisableLocalInterpolation && LastSimulatedState.Parent == null && !HasTeleported()) {
            // Runs once per fixed step. It snapshots the input with the current look and simulates
            // it ahead. It clears the one-shot flags from m_input, because AfterFixedUpdate
            // replays the snapshot, which still carries them, and would otherwise apply them
            // twice.
            if (!m_interpolating) {
                m_input.UseRotation = true;
                m_input.PitchYaw = PitchYaw;
                m_interpolationInput = m_input;
                m_interpolating = true;

                //Must be removed from the next fixed update as well
                m_input.Jump = false;
                m_input.Reload = false;
                m_input.NextAmmo = false;
                m_input.PrevAmmo = false;

                Simulate(m_interpolationInput, out m_interpolationTargetState);
            }

            // The part of the current fixed step already elapsed: with a 0.02 s step and 0.015 s
            // since the last one, t = 0.75. The clamp stops a late frame from overshooting.
            float t = Mathf.Clamp01((float) (Time.timeAsDouble - m_lastFixedUpdateTime) / Time.fixedDeltaTime);
            var renderState = LastSimulatedState;
            renderState.InterpolateTo(m_interpolationTargetState, t);
            // Keeps the live look angles so the camera follows the mouse every frame.
            renderState.PitchYaw = PitchYaw;
            SetState(renderState);
	        // Records the shown position so the next HasTeleported check uses what was rendered.
	        m_lastParent = LastSimulatedState.Parent;
	        m_lastLocalPosition = renderState.LocalPosition;
        }

        // After a state write or controller reset, the ladder reference is dropped.
        if (m_controllerReset) {
            m_ladder = null;
            m_controllerReset = false;
        }
    }

    /// <summary>
    /// Runs after each physics step while the routine is active, then waits for the next one.
    /// </summary>
    private object AfterFixedUpdate() {
        if (m_afterFixedUpdate.IsRunning) {
            m_input.UseRotation = true;
            m_input.PitchYaw = PitchYaw;

            // If a look-ahead ran, the state is rewound and the snapshot replayed, so the step
            // ends where the view was blending. Afterwards the live look and the newer m_input are
            // restored, so input gathered since the snapshot is kept.
            if (m_interpolating && LastSimulatedState.Parent == null && !HasTeleported()) { //Simulate input that started interpolation if locally simulating movement.
                //Revert rotation/stats changed in Update after interpolation started
                var pitchYaw = PitchYaw;
                SetState(LastSimulatedState);

                //Simulate the same input as the interpolation started with to produce the same end state
                var currentInput = m_input;
                m_input = m_interpolationInput;
                StepSimulation();

                //Revert changed back as if there has not been a FixedUpdate
                PitchYaw = pitchYaw;
                m_input = currentInput;
            } else { //Simulate normally
                StepSimulation();

                //Reset flags that may not have been reset in Update if it's disabled or framerate is too low
                m_input.Jump = false;
                m_input.Reload = false;
                m_input.NextAmmo = false;
                m_input.PrevAmmo = false;
            }
	        m_lastParent = LastSimulatedState.Parent;
	        m_lastLocalPosition = LastSimulatedState.LocalPosition;

            // Marks the start of the window that Update uses for t.
            m_lastFixedUpdateTime = Time.fixedTimeAsDouble;
            m_interpolating = false;
        }

        return Yield.WaitForFixedUpdate;
    }

    /// <summary>
    /// Compares the last shown or simulated position, carried along with its parent, against the
    /// current one. More than 0.5 m (0.25 squared) counts as a teleport and suspends the
    /// look-ahead; for example, a 0.6 m jump gives 0.36.
    /// </summary>
    private bool HasTeleported() {
	    var targetPosition = m_lastParent != null ? m_lastParent.transform.TransformPoint(m_lastLocalPosition) : m_lastLocalPosition;
	    var delta = (targetPosition - transform.position).sqrMagnitude;
	    if (delta > 0.25f) {
            Debug.Log($"Teleported {Vector3.Distance(targetPosition, transform.position):0.0}m from {targetPosition} to {transform.position}");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Movement keeps only a direction. (0.3, 0.3), with length 0.42, falls below 0.5 and gives no
    /// movement, while (0.4, 0.4) becomes a full unit vector. Jump is ORed, so a press lasts until
    /// a step clears it.
    /// </summary>
    public void SetInput(Vector2 localMoveDirection, bool jump, bool sprint, bool crouch) {
        m_input.Movement = localMoveDirection;
        m_input.Jump |= jump;
        m_input.Sprint = sprint;
        m_input.Crouch = crouch;
    }

    /// <summary>
    /// Fire and AltFire follow the held state; the other three stay latched until cleared.
    /// </summary>
    public void SetToolInput(bool fire, bool altFire, bool reload, bool nextAmmo, bool prevAmmo) {
        m_input.Fire = fire;
        m_input.AltFire = altFire;
        m_input.Reload |= reload;
        m_input.NextAmmo |= nextAmmo;
        m_input.PrevAmmo |= prevAmmo;
    }

    /// <summary>
    /// Pushes at or below the threshold are dropped rather than summed, so with 0.5 two pushes of
    /// 0.4 add nothing.
    /// </summary>
    public void ApplyVelocity(Vector3 velocity) {
        if (velocity.magnitude > m_forcedVelocityMagnitudeThreshold) {
            m_newForcedVelocity += velocity;
        }
    }

    /// <summary>
    /// A latched Jump survives this because Jump is ORed, and the tool flags are left untouched.
    /// </summary>
    public void ResetInput() {
        SetInput(default, false, false, false);
    }

    /// <summary>
    /// Writes the state onto the transform, stamina, actuator and flags, then resets the controller
    /// to match and flags Update to drop the ladder reference.
    /// </summary>
    protected override void SetState(in PlayerMovementState state) {
        transform.position = state.Parent != null ? state.Parent.transform.TransformPoint(state.LocalPosition) : state.LocalPosition;
        PitchYaw = state.PitchYaw;

        m_stamina.Level = state.Stamina;
        m_isSprinting = state.IsSprinting;
        m_isCrouching = state.IsCrouching;
        m_onLadder = state.OnLadder;
        m_currentForcedVelocity = state.ForcedVelocity;
        m_actuator.CurrentState = new CharacterActuator.State {
            InAir = state.InAir,
            Sliding = state.Sliding,
            VerticalSpeed = state.VerticalSpeed,
            Crouching = state.IsCrouching,
        };
        m_actuator.ResetController();

        m_controllerReset = true;
    }

    /// <summary>
    /// Applies a blended state, then rebuilds the actuator's ground results for it: cleared in air,
    /// otherwise recomputed at the blended position.
    /// </summary>
    protected override void SetInterpolatedState(in PlayerMovementState from, in PlayerMovementState to, float t) {
        var state = from;
        state.InterpolateTo(to, t);
        SetState(state);

        var results = m_actuator.LastResults;
        results.InputVelocity = state.InputVelocity;
        if (state.InAir) {
            results.GroundCollider = null;
            results.GroundNormal = Vector3.zero;
        } else {
            results.GroundNormal = m_actuator.CalculateNormal(out results.GroundCollider);
        }

        m_actuator.LastResults = results;
    }

    /// <summary>
    /// Only position counts: the parent must match and the points must lie within 2 cm (0.0004
    /// squared); states under different parents never match.
    /// </summary>
    protected override bool Equals(in PlayerMovementState local, in PlayerMovementState server) {
        if (local.Parent == server.Parent) {
            return (local.LocalPosition - server.LocalPosition).sqrMagnitude < 0.02f * 0.02f;
        }
        return false;
    }

    /// <summary>
    /// Rotation is set first because forced and ladder movement read the transform's facing.
    /// </summary>
    protected override void Simulate(in PlayerInputData input, out PlayerMovementState state) {
        if (input.UseRotation) {
            PitchYaw = input.PitchYaw;
        }

        // Drops the ladder once its trigger is disabled or inactive, or the capsule is out of
        // reach.
        if (m_ladder != null && !IsLadderTriggerActive()) {
            m_ladder = null;
        }

        m_stamina.Simulate();
        // Stamina is simulated in every case; forced velocity outranks the ladder, which outranks
        // normal movement.
        if (m_currentForcedVelocity != Vector3.zero || m_newForcedVelocity != Vector3.zero) {
            SimulateForcedVelocity(input);
            m_controllerReset = true;
        } else if (m_ladder != null) {
            SimulateLadder(input.Movement);
        } else {
            // Crouch speed also applies while the actuator still reports crouching after the
            // button is released.
            Vector2 velocity = CalculateVelocity(input.Movement, input.Sprint, input.Crouch || m_isCrouching);
            if (!m_actuator.Simulate(velocity, (input.Jump && m_modifiers.Stats.CanJump), input.Crouch, m_isSprinting)) {
                m_controllerReset = true;
            }
        }

        m_toolInput.SetState(input.Fire, input.AltFire, input.Reload, input.NextAmmo, input.PrevAmmo);

        m_isCrouching = m_actuator.CurrentState.Crouching;
        m_onLadder = m_ladder != null;

        state.IsSprinting = m_isSprinting;
        state.IsCrouching = m_isCrouching;
        state.InAir = m_actuator.CurrentState.InAir;
        state.Sliding = m_actuator.CurrentState.Sliding;
        state.OnLadder = m_onLadder;
        state.ForcedVelocity = m_currentForcedVelocity;
        state.VerticalSpeed = m_actuator.CurrentState.VerticalSpeed;
        state.Stamina = m_stamina.Level;

        state.PitchYaw = PitchYaw;
        state.InputVelocity = m_actuator.LastResults.InputVelocity;
        // Inside an interior zone, position is stored relative to its parent, so SetState places
        // the player correctly even if the parent has moved.
        state.Parent = m_interiorBehaviour.InteriorZone != null ? m_interiorBehaviour.InteriorZone.Parent : null;
        state.LocalPosition = state.Parent != null ? state.Parent.transform.InverseTransformPoint(transform.position) : transform.position;
    }

    /// <summary>
    /// Merges queued pushes and moves by the forced velocity plus a small share of input, then
    /// decays it. On the ground, friction removes 0.5 m/s² along the motion and zeroes it once
    /// speed is at most 0.5; in the air, gravity applies. Drag removes 0.2 × v²/2 per second, so 10
    /// m/s loses 0.2 over a 0.02 s step.
    /// </summary>
    private void SimulateForcedVelocity(in PlayerInputData input) {
        if (m_newForcedVelocity != Vector3.zero) {
            m_currentForcedVelocity += m_newForcedVelocity;
            m_newForcedVelocity = Vector3.zero;
        }

        Vector3 playerMovement = input.HasMove
            ? m_playerMovementSpeedDuringForcedMovement * Time.fixedDeltaTime * (transform.forward * input.Movement.y + transform.right * input.Movement.x)
            : Vector3.zero;

        Actuator.Controller.Move(m_currentForcedVelocity * Time.fixedDeltaTime + playerMovement);

        float currentForcedVelocityMagnitude = m_currentForcedVelocity.magnitude;

        if (Actuator.Controller.isGrounded) {
            Actuator.CurrentStateInAir = false;
            // While grounded, downward speed is capped at the actuator's stick-to-ground speed.
            if (m_currentForcedVelocity.y < -Actuator.CurrentConstants.StickToGroupSpeed) {
                m_currentForcedVelocity.y = -Actuator.CurrentConstants.StickToGroupSpeed;
            }
            
            Vector3 friction = -m_kineticFrictionCoeficient * m_currentForcedVelocity.normalized;
            if (currentForcedVelocityMagnitude > friction.magnitude) {
                m_currentForcedVelocity = m_currentForcedVelocity + friction * Time.fixedDeltaTime;
            } else {
                m_currentForcedVelocity = Vector3.zero;
            }
        } else {
            m_currentForcedVelocity.y -= (Physics.gravity.magnitude * Actuator.CurrentConstants.GravityMultiplier) * Time.fixedDeltaTime;
            Actuator.CurrentStateInAir = true;
        }

        float drag = m_dragCoeficient * currentForcedVelocityMagnitude * currentForcedVelocityMagnitude / 2;
        m_currentForcedVelocity -= m_currentForcedVelocity.normalized * drag * Time.fixedDeltaTime;

        if (Actuator.Controller.isGrounded && (m_currentForcedVelocity.x * m_currentForcedVelocity.x + m_currentForcedVelocity.z * m_currentForcedVelocity.z) < ForcedVelocitySquaredMagnitudeThreshold) {
            m_currentForcedVelocity = Vector3.zero;
        }
    }

    /// <summary>
    /// Splits look-relative input into a vertical and a horizontal part, so climb speed follows
    /// pitch. Looking 45° up with full forward gives 0.71 up and 0.71 horizontal. Off the ground
    /// the horizontal part scales to 0.28, and at 7 m/s the climb is about 4.95 m/s. Any non-zero
    /// horizontal part under 0.2 is raised to 0.2.
    /// </summary>
    private void SimulateLadder(Vector2 velocity) {
        if (velocity.sqrMagnitude > 1) {
            velocity.Normalize();
        }

        Vector3 up = Vector3.up;
        Vector3 playerVelocity = m_pitchPivot.forward * velocity.y + m_pitchPivot.right * velocity.x;
        float sizeUp = Vector3.Dot(playerVelocity, up);
        Vector3 moveUp = up * sizeUp;
        Vector3 moveSide = Vector3.ProjectOnPlane(playerVelocity, up);

        float move = moveSide.magnitude;
        if (move > 0 && move < 0.2f) {
            moveSide = moveSide.normalized * 0.2f;
        }

        if (!m_actuator.Controller.isGrounded) {
            moveSide *= m_ladderSideSpeedRatio;
        }

        playerVelocity = moveUp + moveSide;
        m_ladderVelocity.x = Vector3.Dot(playerVelocity * m_ladderSpeed, m_actuator.transform.right);
        m_ladderVelocity.y = Vector3.Dot(playerVelocity * m_ladderSpeed, up);

        m_actuator.Controller.Move(playerVelocity * m_ladderSpeed * Time.fixedDeltaTime);
    }

    private bool IsLadderTriggerActive() {
        if (m_ladder == null || !m_ladder.enabled || !m_ladder.gameObject.activeInHierarchy)
            return false;

        var position = m_actuator.Controller.transform.TransformPoint(m_actuator.Controller.center);
        // Within reach means within half the capsule height plus 5 cm of its centre.
        return m_ladder.WithinDistance(position, m_actuator.Controller.height * 0.5f + 0.05f);
    }

    /// <summary>
    /// Sprint starts only on the ground with a stamina level above 0.5. It continues, even in the
    /// air, while sprint is held, forward input is positive and stamina covers 65 × step ×
    /// modifier, e.g. 1.3 per 0.02 s step. While sprinting, input (0.6, 0.8) gives (3.51, 7.5),
    /// which is clamped to length 7.5.
    /// </summary>
    private Vector2 CalculateVelocity(Vector2 input, bool sprint, bool crouch) {
        if (input.sqrMagnitude > 1) {
            input.Normalize();
        }

        if (crouch) {
            m_isSprinting = false;
            return input * CrouchSpeed;
        } else {
            float run = RunSpeed;
            float sprintSpeed = SprintSpeed;

            if (sprintSpeed > run && !m_actuator.CurrentState.InAir && sprint && m_stamina != null && m_stamina.Level > 0.5f) {
                m_isSprinting = true;
            }

            float sprintDrain = 65 * Time.fixedDeltaTime * m_modifiers.Stats.SprintStaminaDrain;
            if (sprintSpeed <= run || !sprint || m_stamina == null || m_stamina.CurrentStamina < sprintDrain || input.y <= 0) {
                m_isSprinting = false;
            }

            if (m_isSprinting) {
                m_stamina.CurrentStamina -= sprintDrain;
                return Vector2.ClampMagnitude(new Vector2(input.x * (run + sprintSpeed) / 2, sprintSpeed), sprintSpeed);
            } else {
                return input * run;
            }
        }
    }
}
