/*
 * Aims and fires a two-axis gun at enemies of its team. Each frame, unless a remote controller is
 * attached, the server picks a target in priority order: an external provider, then the aggro
 * enemy taken from damage events, then the cached detector. When reload finds nothing to load, the
 * server drops the target. Every instance then turns the yaw and pitch pivots toward the aim point
 * at capped speeds, and only the server sets charging and firing after range and hit tests. The
 * target and half-precision angles are synced to clients, and aggro state is saved and
 * late-loaded.
 */
using Newtonsoft.Json;
using Rock;
using Rock.Collections;
using System;
using System.Linq;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Assertions;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class Turret : ToolUser, IPersistentBehaviourLateLoad<DataTurret>
{
    protected override void Awake()
    {
        base.Awake();
        // Init is guarded by m_team, so later calls from the Inventory getter are cheap; it must
        // run before the damage subscription because enemy checks in OnDamaged read Team.
        Init();

        // Setup aggro.
        m_aggro.Initialize(m_aggroSwitchTime, m_deaggroTime);

        // Listen to damages.
        m_damaged.Init((GetSelfTarget() as TargetWithHealth).Health.Events,
            (DamageEvent args) => { OnDamaged(args); });

        // Paired with Unsubscribe in OnDestroy; the handler is bound to the health events of the
        // turret's own target, which must be a TargetWithHealth for the cast above to succeed.
        m_damaged.Subscribe();
    }

    void OnDestroy()
    {
        // Removes the damage handler so events raised after destruction no longer reach aggro
        // logic.
        m_damaged.Unsubscribe();
    }

    void OnEnable()
    {
        // The defense system is resolved by Init during Awake and stays null when the team object
        // has none, so registration is skipped for standalone turrets.
        if (m_defenseSystem != null)
            m_defenseSystem.Register(this);
    }

    void OnDisable()
    {
        // Releasing the detector leaves the handle invalid; UpdateDetector rebuilds it on the next
        // server update after the turret is enabled again.
        m_detector.Remove();

        if (m_defenseSystem != null)
            m_defenseSystem.Unregister(this);

        // Clearing both flags stops a disabled turret from continuing to charge or shoot.
        m_weapon.IsFiring = false;
        m_weapon.IsCharging = false;
    }

    public override void OnStartClient()
    {
        // The self-assignment of YawPitch re-runs the setters, which wrap and clamp the angles
        // received through OnDeserialize and apply them to the pivot transforms, because
        // deserialization writes only the fields.
        base.OnStartClient();

        // [Rotations] Update rotation after initialization.
        YawPitch = YawPitch;
    }

    /// <summary>
    /// Target selection runs only on the server, but aiming runs on every instance, so clients
    /// rotate toward the synced target themselves.
    /// </summary>
    void Update()
    {
        // [Logic] No need to use resources AI to calculate target stuff when not needed.
        if (RemoteControlled)
            return;

        // HasAmmo is true when there is no reloader. Without ammo, a reload is attempted only when
        // not already reloading and the trigger allows it; a failed reload clears the target, so
        // AimAndFire falls into the idle sweep.
        if (isServer)
        {
            if (HasAmmo)
            {
                // [Logic] Find current target.
                UpdateTarget();
            }
            else
            {
                // No ammo and ready to reload - just remove the current target so the turret starts idling
                if (!Weapon.IsReloading && Weapon.Trigger.CanReload)
                {
                    // We have no ammo to load (no reload) lets drop the target.
                    if (!Weapon.Reloader.Reload())
                        Target = null;
                }
            }
        }

        // [DevOptions] Turrets disabled.
        if (DevSettings.Instance.DisableTurrets)
        {
            // [Logic] Stop firing, aim or whatever.
            m_weapon.IsFiring = false;
            // Aiming is skipped as well, so the turret holds its current pose while this setting
            // is on.
            m_weapon.IsCharging = false;
        }
        else
        {
            // [Logic] Aim towards target, fire...
            AimAndFire();
        }
    }

    /// <summary>
    /// Field order must match OnDeserialize: target reference, then yaw, then pitch. The method
    /// reports written data whether or not initialState is set.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        m_currentTarget.Serialize(writer);

        // [Data] System working with half precision. Use packed angles instead.
        writer.WriteHalf(m_yaw);
        // Half precision keeps angles in the 256 to 360 degree range at a step of 0.25 degrees, so
        // a yaw of 300.1 arrives as 300.0.
        writer.WriteHalf(m_pitch);

        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Reads in exactly the order OnSerialize writes.
        m_currentTarget.Deserialize(reader);

        // [Data] System working with half precision, saves four bytes per turret :-)
        m_yaw = reader.ReadHalf();
        // Stored without touching the pivots; the rotation is applied later when YawPitch is
        // assigned, as in OnStartClient or during the next rotation step.
        m_pitch = reader.ReadHalf();
    }

    public override InventoryBase Inventory
    {
        get
        {
            // Init runs here because the inventory may be requested before Awake; the first call
            // resolves the team and the inventory source.
            Init();
            return m_inventory;
        }
    }

    public override Tool ActiveTool { get { return m_weapon; } }
    public Weapon Weapon => m_weapon;
    public DefenseSystem DefenseSystem => m_defenseSystem;
    public override QTransform AimOrigin => m_aimOrigin;
    /// <summary>
    /// Muzzle is the same transform as the aim origin.
    /// </summary>
    public Transform Muzzle => m_aimOrigin;
    public Transform YawPivot => m_yawPivot;
    public QTransform LocalPivot => m_localPivot;
    public Transform CameraTransform => m_cameraTransform;

    /// <inheritdoc cref="m_minPitch"/>
    public float MinPitch => m_minPitch;

    /// <inheritdoc cref="m_maxPitch"/>
    public float MaxPitch => m_maxPitch;

    /// <inheritdoc cref="m_trackingRange"/>
    public float TrackingRange => m_trackingRange;

    public bool HasTarget { get { return !m_currentTarget.IsNull; } }

    public Team Team
    {
        get { return m_team; }
    }

    public bool IgnoreVisibility
    {
        get
        {
            // Visibility checks are also skipped whenever the target provider currently supplies a
            // target, which changes how HitTest accepts hits.
            return m_ignoreVisibility ||
                    (m_targetProvider != null && m_targetProvider.Target != null);
        }
    }

    public ItemDefinition LoadedAmmo
    {
        get
        {
            return m_weapon.Reloader != null
                ? m_weapon.Reloader.LoadedAmmoItem
                : null;
        }
    }

    public int LoadedBulletCount
    {
        get
        {
            // Weapons without a reloader report one loaded bullet.
            return m_weapon.Reloader != null
                ? m_weapon.Reloader.LoadedAmmoAmount
                : 1;
        }
    }

    public bool HasAmmo
    {
        get
        {
            // A weapon without a reloader never runs out of ammo as far as this check is
            // concerned.
            return (m_weapon.Reloader == null ||
                m_weapon.Reloader.LoadedAmmoAmount > 0);
        }
    }
    public bool IsOutOfAmmo => m_weapon.IsOutOfAmmo;

    /// <inheritdoc cref="m_shake"/>
    public ShakeData ShakeData => m_shake;

    /// <summary>
    /// Both components are in degrees per second.
    /// </summary>
    public Vector2 RotationSpeed => new Vector2(m_yawSpeed, m_pitchSpeed);

    /// <inheritdoc cref="m_targetPredictionPlayer"/>
    /// <inheritdoc cref="m_targetPredictionAi"/>
    [Display(240)]
    public bool UsesTargetPrediction => Team.IsPlayer()
        ? m_targetPredictionAi
        : m_targetPredictionPlayer;

    /// <inheritdoc cref="m_remoteController"/>
    [Display(246)]
    public GameObject RemoteController
    {
        get
        {
            return m_remoteController;
        }
        set
        {
            // Only a real change resets state: firing, charging and the aim target are cleared so
            // nothing carries over between local and remote control, then the two object lists are
            // toggled.
            if (m_remoteController != value)
            {
                m_remoteController = value;

                // [Logic] Reset targeting.
                m_weapon.IsFiring = false;
                m_weapon.IsCharging = false;
                AimTarget = null;

                UpdateRemotelyControlled();
            }
        }
    }

    public bool RemoteControlled { get { return m_remoteController != null; } }

    [Display(268)]
    public Target Target
    {
        get { return m_currentTarget; }
        private set
        {
            // Assigning the same target again does not mark the object dirty. Every sync bit is
            // set, so the next serialization sends the target together with both angles.
            if (m_currentTarget != value)
            {
                m_currentTarget = value;
                SetDirtyBit(uint.MaxValue); // Must be set for sync to work.
            }
        }
    }

    [Slider(0, 360, 282)]
    /// <summary>
    ///     Gets or sets the current yaw angle in degrees.
    /// </summary>
    public float Yaw
    {
        get { return m_yaw; }
        set
        {
            // The angle is wrapped by 360, so assigning 370 stores 10; the pivot rotates about
            // m_yawNormal in its local space.
            m_yaw = MathUtil.Mod(value, 360);
            m_yawPivot.localRotation = Quaternion.AngleAxis(m_yaw, m_yawNormal);
        }
    }

    [Slider(-89, 89, 293)]
    /// <summary>
    /// Gets or sets the current pitch angle in degrees.
    /// </summary>
    public float Pitch
    {
        get { return m_pitch; }
        set
        {
            // The angle is wrapped to -180..180 before clamping, so 350 becomes -10 and stays
            // within the default -45..45, while 100 is clamped to 45.
            m_pitch = Mathf.Clamp(MathUtil.Wrap(value, -180, 180), m_minPitch, m_maxPitch);
            m_pitchPivot.localRotation = Quaternion.AngleAxis(m_pitch, m_pitchNormal);
        }
    }

    public Vector2 YawPitch
    {
        get { return new Vector2(m_yaw, m_pitch); }
        set
        {
            // Each setter rotates its own pivot, and each axis is wrapped or clamped
            // independently.
            Yaw = value.x;
            Pitch = value.y;
        }
    }

    [Display(310)] protected TeamMask DebugTeamMask => m_detectorTeamMask;

    [Display(316)]
    protected DictionaryEnumerable<Target, string> DebugTargets
    {
        get
        {
            return m_detector.GetDebugTargets();
        }
    }

    [Validate("Target must be TargetWithHealth")]
    protected bool ValidateTargetHasHealth
    {
        get
        {
            // Passes when the turret has no self target at all, so only a present target of the
            // wrong type fails validation.
            return GetSelfTarget() == null || GetSelfTarget() as TargetWithHealth != null;
        }
    }

    [Validate("YawPivot and PitchPivot must not contain the Turret component or be parents of the Turret component.")]
    protected bool ValidatePivotHierarchy
    {
        get
        {
            // If a pivot were an ancestor of the turret, rotating it would move the turret's own
            // transform, which LocalPivot and RotateTowards use as their reference frame.
            return !transform.IsChildOf(m_yawPivot) && !transform.IsChildOf(m_pitchPivot);
        }
    }

    [Header("Turret data")]
    [NotNull]
    [SerializeField]
    [Tooltip("Position from which is the agent aiming, camera for players, arbitrary location for AI agents")]
    Transform m_aimOrigin;

    /// <summary>
    /// Axes are expressed in each pivot's local space and are used both by the angle setters and by
    /// UpdatePivot.
    /// </summary>
    [SerializeField, FormerlySerializedAs("YawNormal")]
    Vector3 m_yawNormal = new Vector3(0, 0, 1);
    [SerializeField, FormerlySerializedAs("PitchNormal")]
    Vector3 m_pitchNormal = new Vector3(0, 1, 0);

    [NotNull]
    [SerializeField, Tooltip("Turret weapon"), FormerlySerializedAs("Weapon")]
    Weapon m_weapon;

    [SerializeField, Tooltip("Horizontal rotation speed in degrees per second"), FormerlySerializedAs("YawSpeed")]
    float m_yawSpeed = 60;

    [SerializeField, Tooltip("Vertical rotation speed in degrees per second"), FormerlySerializedAs("PitchSpeed")]
    float m_pitchSpeed = 60;

    [SerializeField, Tooltip("Pivot of horizontal rotation"), FormerlySerializedAs("YawPivot")]
    Transform m_yawPivot;

    [SerializeField, Tooltip("Pivot of vertical rotation"), FormerlySerializedAs("PitchPivot")]
    Transform m_pitchPivot;

    [Range(-89f, 89f)]
    [SerializeField, FormerlySerializedAs("MinPitch")]
    float m_minPitch = -45f;

    [Range(-89f, 89f)]
    [SerializeField, FormerlySerializedAs("MaxPitch")]
    float m_maxPitch = 45f;

    [SerializeField]
    bool m_targetProjectiles = false;

    [SerializeField, FormerlySerializedAs("LocalPivot")]
    QTransform m_localPivot;

    /// <summary>
    /// Filled by UpdatePivot and passed both to the detector evaluator and to the aim calculation
    /// in RotateTowards.
    /// </summary>
    [SerializeField, Tooltip("Distance between head pivot and muzzle when aiming forward")]
    float m_muzzleHeight = 0.0f;

    [Header("AI data")]
    [SerializeField]
    int m_chargeAngle = 5;
    /// <summary>
    /// Null until Init runs, and it doubles as Init's guard.
    /// </summary>
    Team m_team = null;
    InventoryBase m_inventory = null;
    DefenseSystem m_defenseSystem;

    /// <summary>
    /// Multiplies weapon range, so a 40 m weapon with 1.5 gives the detector a 60 m maximum range.
    /// </summary>
    [SerializeField, Tooltip("Turret will start tracking targets closer than this range multiple")]
    float m_trackingRange = 1.5f;

    /// <summary>
    /// Multiplies weapon range for firing: a 40 m weapon with 1 fires only within 40 m plus the
    /// target's aim radius.
    /// </summary>
    [SerializeField, Tooltip("Turret will shoot when target is closer than this range multiple")]
    float m_shootRange = 1;

    [SerializeField, Tooltip("Ignores visibility checks before deciding to fire, does simple direct visibility check to prevent hitting friendly targets")]
    bool m_ignoreVisibility = false;

    [SerializeField, Tooltip("Aiming pitch used when idling. Should be between Min Pitch and Max Pitch")]
    float m_idlePitch = 0;

    [SerializeField, Tooltip("Half-angle turret uses when idling")]
    float m_idleAngle = 45;

    [SerializeField, Tooltip("Speed of idle rotation")]
    float m_idleSpeed = 30;

    [Header("Remote control data")]
    [SerializeField]
    ShakeData m_shake;

    [NotNull]
    [SerializeField, Tooltip("Objects active when remotely controlled")]
    Object[] m_remoteControlled = EmptyArray<Object>.Value;

    [NotNull]
    [SerializeField, Tooltip("Objects active when not remotely controller")]
    Object[] m_locallyControlled = EmptyArray<Object>.Value;

    [SerializeField, Tooltip("Camera transform when controlled through turret controller, when null turret is not controllable")]
    Transform m_cameraTransform;

    [SerializeField, Tooltip("If set, will be querried for the target first before the standard target search")]
    TurretTargetProvider m_targetProvider;

    [SerializeField, Tooltip("Use target movement prediction against player-owned objects")]
    bool m_targetPredictionPlayer;

    [SerializeField, Tooltip("Use target movement prediction against AI-owned objects")]
    bool m_targetPredictionAi = true;

    [SerializeField, Tooltip("Length of time when the turret is aggroed. Set to zero to disable aggro.")]
    float m_deaggroTime = 0.0f;

    [SerializeField, Tooltip("How long to keep current target during aggro before changing to another one")]
    float m_aggroSwitchTime = 5.0f;

    [SerializeField, Tooltip("Range of the alert, Set to zero to not raise any alert at all")]
    float m_alertRange = 0.0f;

    /// <summary>
    /// Synced through OnSerialize and OnDeserialize; holds no value when there is no target.
    /// </summary>
    NetworkReference<Target> m_currentTarget;

    // [Optimization] Stored separately so the quaternion is calculated only when needed.
    float m_yaw = 0;
    float m_pitch = 0;

    //  When having remote control, all local logic should be deactivated.
    GameObject m_remoteController;
    /// <summary>
    /// Sign of the idle sweep, flipped between 1 and -1 each time a sweep end is reached.
    /// </summary>
    float m_idleDirection = 1;

    /// <summary>
    /// Filled on demand by TryCacheComponent and used for the target's velocity in lead prediction.
    /// </summary>
    NavMeshAgent m_targetAgent;

    // Target detection
    DetectorHandle<TurretFilterEvaluator> m_detector;
    /// <summary>
    /// These three values record the settings the detector was last built with, so UpdateDetector
    /// rebuilds only on change.
    /// </summary>
    float m_detectorMinRange;
    float m_detectorMaxRange;
    TeamMask m_detectorTeamMask;

    // Event subscriber helper
    EventSubscriber<DamageEvent> m_damaged;//!< Detects damages

    // Aggro helper
    Aggro m_aggro;

    public Turret()
    {
        m_sendInterval = 0.24f;
    }

    void Init()
    {
        if (m_team != null)
            return;

        m_team = GetComponentInParent<Team>(true);

        // Find cargo bay.
        if (m_team.TryGetComponentSafe(out m_defenseSystem))
        {
            // With a defense system, the turret draws from its cargo; otherwise the team object's
            // own inventory component is used, if present.
            m_inventory = m_defenseSystem.Cargo;
        }
        else
        {
            m_team.TryGetComponentSafe(out m_inventory);
        }
    }

    void OnDamaged(DamageEvent args)
    {
        // Switch to this target when damaged.
        if (args.Damage >= 0 &&
            args.TryGetTarget(out Target agent) &&
            agent.IsEnemy(Team))
        {
            // Only damage with a non-negative amount from an enemy of the turret's team is
            // forwarded, and the aggro helper decides, using the switch time set in Awake, whether
            // to change targets.
            m_aggro.TryToSwitchTarget(agent);
        }
    }

    /// <summary>
    /// Updates range and team mask for our cached detector instance.
    /// </summary>
    void UpdateDetector()
    {
        // [Change] Don't use inactive turrets.
        if (!isActiveAndEnabled)
            return;

        // The minimum range comes from the weapon's AI minimum and the maximum from weapon range
        // times the tracking multiplier; both are recomputed every call, so weapon changes are
        // picked up.
        float shootingRange = m_weapon.AiMinimumRange;
        float distanceRange = m_weapon.Range * m_trackingRange;
        TeamMask enemies = TeamRelations.GetEnemies(m_team);

        // Detect possible range change.
        if (!m_detector.IsValid ||
            m_detectorMinRange != shootingRange ||
            m_detectorMaxRange != distanceRange ||
            m_detectorTeamMask != enemies)
        {
            // Reached only when the handle is invalid or a range or the enemy mask changed. Edits
            // to the pivot, pitch limits or muzzle height alone do not rebuild the evaluator.
            QTransform worldPivot = QTransform.CalculateWorldTransform(m_localPivot, transform);

            TurretFilterEvaluator evaluator = new TurretFilterEvaluator
            {
                LocalPivot = { pos = m_localPivot.Position, rot = m_localPivot.Orientation },
                MuzzleHeight = m_muzzleHeight,
                PivotToMuzzleDistance = (worldPivot.Position - m_aimOrigin.position).magnitude,
                MinPitch = m_minPitch,
                MaxPitch = m_maxPitch,
                MinRange = shootingRange,
                MaxRange = distanceRange,
                TargetProjectiles = m_targetProjectiles,
                TeamMask = enemies
            };

            // Update the detector with new data.
            m_detector.Update(transform, evaluator);

            // Cache the data used to update the detector,
            // used to detect a change of any value and to update the detector lazily.
            m_detectorMinRange = shootingRange;
            // Caching happens after the update so a failed comparison next frame reflects exactly
            // what the detector holds.
            m_detectorMaxRange = distanceRange;
            m_detectorTeamMask = enemies;
        }
    }

    [Button(ButtonFlags.EditMode | ButtonFlags.PlayMode, null, null, 497)]
    void UpdatePivot()
    {
        // Records undo before the pivots are reset, so the whole operation can be reverted in the
        // editor.
        EditorUtils.RecordUndo(this, "UpdatePivot");

        // Both pivots are reset to identity so the geometry is measured in the rest pose.
        m_pitchPivot.localRotation = Quaternion.identity;
        m_yawPivot.localRotation = Quaternion.identity;

        var pivot1 = m_yawPivot;
        var pivot2 = m_pitchPivot;
        var normal1 = m_yawNormal;
        var normal2 = m_pitchNormal;

        // pivot1 must be the outer pivot; when the pitch pivot is not under the yaw pivot, the
        // pairs are swapped so the parent axis is handled first.
        if (!m_pitchPivot.IsChildOf(m_yawPivot))
        {
            MathUtil.Swap(ref pivot1, ref pivot2);
            MathUtil.Swap(ref normal1, ref normal2);
        }

        // The cross product of the inner axis in world space and the muzzle direction is
        // perpendicular to both and is used as the pivot's up direction.
        Vector3 aimOrientationWorld = Vector3.Cross(
            pivot2.TransformVector(normal2),
            Muzzle.forward);

        // A plane through the outer pivot with the outer axis as its normal is used to project
        // along that axis.
        Plane pitchPlane = new Plane(pivot1.TransformVector(normal1.normalized), pivot1.position);

        // Moving from the outer pivot along its axis by the inner pivot's signed distance gives
        // the point on the outer axis level with the inner pivot.
        Vector3 aimPositionWorld = pivot1.position +
            pitchPlane.normal * pitchPlane.GetDistanceToPoint(pivot2.position);

        m_localPivot.Position = aimPositionWorld;
        m_localPivot.Orientation = Quaternion.LookRotation(Muzzle.forward, aimOrientationWorld);
        // Stored relative to the turret so it stays valid when the turret moves.
        m_localPivot = QTransform.CalculateLocalTransform(m_localPivot, transform);
        // Euler angles are rounded to 0.0001 degrees to strip floating-point noise from the
        // serialized orientation.
        m_localPivot.Orientation.eulerAngles = m_localPivot.Orientation.eulerAngles.Round(0.0001f);

        // Muzzle height is relative to the pitch pivot.
        Vector3 aimOrientationLocal = pivot2.InverseTransformDirection(aimOrientationWorld);
        QTransform muzzlePivotSpace = QTransform.CalculateLocalTransform(Muzzle, pivot2);
        // The muzzle offset is projected on the up direction in inner-pivot space, giving how far
        // the muzzle sits above the pitch axis.
        m_muzzleHeight = Vector3.Dot(muzzlePivotSpace.Position, aimOrientationLocal);

        EditorUtils.SetDirty(this);
    }

    /// <summary>
    ///     Aims turret towards current target and fires if it's close enough.
    /// </summary>
    private void AimAndFire()
    {
        // Without a target, the else branch clears the weapon flags and runs the idle sweep.
        if (m_currentTarget.TryGetValue(out Target target) && target != null)
        {
            // Find aim points.
            Vector3 targetPos = target.GetAimPoint(out float targetRadius);

            // [Hack] Target any object using navmesh agent because they're usually slow moving enemies.
            if (UsesTargetPrediction && Weapon.Reloader != null && target.TryCacheComponent(ref m_targetAgent))
            {
                // Lead is a single estimate: with 30 m to the target and a 300 m/s muzzle
                // velocity, travel time is 0.1 s, so an agent moving at 5 m/s is led by 0.5 m.
                float bulletVelocity = Weapon.Reloader.LoadedAmmo.MuzzleVelocity;
                float travelTime = (Muzzle.position - targetPos).magnitude / bulletVelocity;

                targetPos += m_targetAgent.velocity * travelTime;
            }

            AimTarget = targetPos;

            // Try to rotate towards target, if failed, stop shooting!
            if (!RotateTowards(targetPos, m_chargeAngle))
            {
                m_weapon.IsFiring = false;
                m_weapon.IsCharging = false;
                return;
            }

            // Server only section, check if in range, prevent cheating.
            if (isServer)
            {
                // The muzzle should be in between the turret and the targeted object.
                if (IsTargetInRange(targetPos, targetRadius))
                {
                    // Charging starts as soon as the target is in range, but firing also needs
                    // loaded ammo and a hit test that passes.
                    m_weapon.IsCharging = true;
                    m_weapon.IsFiring = HasAmmo && HitTest(targetPos);
                }
                else
                {
                    m_weapon.IsFiring = false;
                    m_weapon.IsCharging = false;
                }
            }
        }
        else
        {
            m_weapon.IsFiring = false;
            m_weapon.IsCharging = false;

            // [Idling] Just shake it around so it looks like it is idling :-)
            if (RotateTowardsAngle(new Vector2(m_idleAngle * m_idleDirection, m_idlePitch), m_idleSpeed / m_yawSpeed))
            {
                // Reaching one end of the sweep reverses the direction for the next frames.
                m_idleDirection *= -1;
            }
        }
    }

    public bool IsCurrentTarget(GameObject hit)
    {
        // Returns false when there is no current target or nothing was hit.
        if (Target == null || hit == null)
            return false;

        Transform target = Target.transform;

        // When the target belongs to a team, a hit on any child of the team's transform counts as
        // hitting the target.
        if (Target.Team != null)
            target = Target.Team.transform;

        return hit == Target.gameObject || hit.transform.IsChildOf(target);
    }

    public bool IsTargetInRange(Vector3 target, float aimRadius)
    {
        // Squares are compared to avoid a square root: a range of 40, multiplier 1 and radius 2
        // allow up to 42 squared, that is 1764.
        return ((Muzzle.position - target).sqrMagnitude <= MathUtil.Square(m_weapon.Range * m_shootRange + aimRadius));
    }

    public bool HitTest(Vector3 target)
    {
        WeaponReceiver receiver = m_weapon.Receiver;
        // Default ammo stats are used when the weapon has no reloader.
        AmmoStats stats = m_weapon.Reloader != null ? m_weapon.Reloader.LoadedAmmo : AmmoStats.Default;
        HitData hit;

        // A hit beyond the shooting range counts as a miss, as does a failed receiver test.
        if (receiver.HitTest(stats, out hit) && hit.Distance <= m_weapon.Range * m_shootRange)
        {
            // Target rigidbodies rely so much on gravity that they don't hit if target moves away.
            // Whack 'em anyway because the error is higher than potentially hitting an obstacle.
            if (UsesTargetPrediction && hit.Distance > (Muzzle.position - target).magnitude)
                return true;

            // In this mode, a hit passes when it has no collider or when the collider's root
            // differs from the turret's root.
            if (IgnoreVisibility)
            {
                return hit.ColliderObject == null ||
                    hit.ColliderObject.transform.root != transform.root;
            }
            else
            {
                return IsCurrentTarget(hit.ColliderObject);
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    ///     Rotates pivots toward a given target.
    /// </summary>
    bool RotateTowards(Vector3 target, float angleThreshold = 0.1f)
    {
        // The pivot's world pose is built from the turret's rotation and position only, and the
        // helper returns the yaw and pitch that point the offset muzzle at the target.
        float2 targetYawPitch = TurretHelper.CalculateRotation(math.mul(new RigidTransform(transform.rotation, transform.position), (RigidTransform)LocalPivot), target, m_muzzleHeight);
        return RotateTowardsAngle(targetYawPitch, angleThreshold: angleThreshold);
    }

    public bool RotateTowardsAngle(Vector2 targetYawPitch, float speed = 1f, float angleThreshold = 0.1f)
    {
        // The per-frame step is speed times deltaTime: at 60 degrees per second and 0.02 s, each
        // axis moves at most 1.2 degrees.
        var yawPitch = RotateTowardsAngle(YawPitch, targetYawPitch,
            new Vector2(m_yawSpeed, m_pitchSpeed) * speed * Time.deltaTime);

        // The setters wrap yaw and clamp pitch, so a target pitch beyond the limits is never
        // reached and this method keeps returning false.
        YawPitch = yawPitch;

        // Check if finished rotating.
        // [Bugfix] Target prediction fails when turret is near 180.
        Vector2 delta = yawPitch - targetYawPitch;

        // Yaw error is wrapped into -180..180, so a yaw of 359 against a target of 1 gives -2
        // rather than 358.
        if (delta.x < -180)
            delta.x += 360;

        if (delta.x > 180)
            delta.x -= 360;

        // The threshold is compared squared: 0.1 degrees means a squared error below 0.01.
        return Vector2.SqrMagnitude(delta) < angleThreshold * angleThreshold;
    }

    /// <summary>
    ///     Rotates vertical or horizontal pivot.
    /// </summary>
    static Vector2 RotateTowardsAngle(Vector2 yawPitch, Vector2 targetYawPitch, Vector2 maxDelta)
    {
        // The target is shifted by 360 to take the short way: a yaw of 350 toward 10 turns the
        // target into 370, so the turret moves +20, and the Yaw setter wraps the result.
        targetYawPitch.x = MathUtil.Mod(targetYawPitch.x, 360);

        // Rotate towards target.
        if (targetYawPitch.x - yawPitch.x > 180) { targetYawPitch.x -= 360; }
        if (yawPitch.x - targetYawPitch.x > 180) { targetYawPitch.x += 360; }

        // Each axis is clamped separately to its own maximum step.
        return yawPitch + (targetYawPitch - yawPitch).Clamp(-maxDelta, maxDelta);
    }

    /// <summary>
    /// Updates the <see cref="Target"/> variable for the aim to point to.
    /// </summary>
    void UpdateTarget()
    {
        // Trick: Early target search results in shorter delay between tracking the target for the first time.
        // Updating detector uses physics query, must be run from main thread.
        UpdateDetector();

        // Lost previous target or we got better (closer) target while still having active one.
        Target lastTarget = Target;

        // If target provider is set and has some new target, use it as first, no other requirements...
        if (m_targetProvider != null && m_targetProvider.Target != null && m_targetProvider.Target.IsActive)
        {
            // lastTarget is set to the provided target so provider choices never raise an alert.
            Target = m_targetProvider.Target;
            lastTarget = Target;
        }
        else
        {
            Target enemy;
            // The aggro enemy takes precedence over the detector while aggro is active.
            if (m_aggro.TryGetCurrentEnemy(out enemy))
            {
                // Provide the currently aggroed enemy as a target hint.
                // Complex logic inside the detector will pass the object through.
                Target = enemy;
            }
            else
            {
                // Try to find an enemy to attack.
                RaycastHit hit;
                // The detector's cached result is read here; the hit information is not used.
                if (m_detector.TryGetVisibleTarget(out Target visibleEnemy, out hit))
                {
                    Target = visibleEnemy;
                }
                else
                {
                    // Clearing the target here sends AimAndFire into the idle sweep.
                    Target = null;
                }
            }
        }

        // Alert any turrets nearby when starting combat or switching target.
        if (m_alertRange > 0 &&
            Target != null && lastTarget != Target)
        {
            // An alert is raised only when the range is positive and the target is new, so keeping
            // the same target does not repeat alerts.
            EnemyAlerts.AddAlert(transform.position, m_alertRange, Target);
        }
    }

    void UpdateRemotelyControlled()
    {
        // Runs only when the remote controller changes, toggling the two object lists as a pair.
        bool hasRemote = m_remoteController != null;
        Object[] toggleOn = hasRemote ? m_locallyControlled : m_remoteControlled;
        Object[] toggleOff = hasRemote ? m_remoteControlled : m_locallyControlled;

        UnityEngine.Extensions.SetActive(toggleOn, false);
        UnityEngine.Extensions.SetActive(toggleOff, true);
    }

    void IPersistentBehaviourBase<DataTurret>.Save(DataTurret data)
    {
        // Persists the current aggro enemy as a reference along with the time of the last aggro.
        data.AggroEnemy = m_aggro.CurrentEnemy.SaveReference();
        data.AggroTime.Value = m_aggro.LastAggroTime;
    }

    void IPersistentBehaviourLateLoad<DataTurret>.LateLoad(DataTurret data)
    {
        // Load previously aggroed enemy, might help biomes when the turret with target changes biomes.
        m_aggro.LastAggroEnemy = data.AggroEnemy.TryLoadReference(out Target enemy) ? enemy : null;
        // Restores the aggro time, so a saved aggro period continues under the same deaggro timing
        // after load.
        m_aggro.LastAggroTime = data.AggroTime.Value;
    }

    void OnDrawGizmos()
    {
        if (Muzzle == null)
            return;

        // The self-assignments reapply the stored angles to the pivots so the editor view matches
        // the fields.
        Yaw = Yaw;
        Pitch = Pitch;

        Gizmos.color = Color.yellow;

        if (Target != null)
            Gizmos.DrawLine(Muzzle.position, Target.transform.position);

        if (AimTarget.HasValue)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(AimTarget.Value, 0.3f);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(Muzzle.position, Muzzle.position + Muzzle.forward);

        Gizmos.color = Color.red;
        Vector3 yawNormal = m_yawPivot.TransformDirection(m_yawNormal);
        GizmoExtension.DrawCircle(m_yawPivot.position, yawNormal, 2.5f);

        Gizmos.color = Color.yellow;
        Vector3 pitchNormal = m_pitchPivot.parent.TransformDirection(m_pitchNormal);
        Vector3 pitchOrientation = (Quaternion.Inverse(m_pitchPivot.rotation) * Muzzle.rotation).GetForward();
        Vector3 pitchForward = m_pitchPivot.parent.TransformDirection(pitchOrientation);

        GizmoExtension.DrawSemiCircle(m_pitchPivot.position, pitchForward * 2.5f, pitchNormal, m_minPitch, m_maxPitch);

        Gizmos.color = Color.cyan;
        QTransform worldPivot = QTransform.CalculateWorldTransform(m_localPivot, transform);

        GizmoExtension.DrawCircle(worldPivot.Position, worldPivot.Up, 1.0f);
        Gizmos.DrawLine(worldPivot.Position, worldPivot.Position + worldPivot.Up);

        // Only the first detector pair is drawn, and only when the detector currently holds
        // results.
        if (m_detector.TryGetTargets(out NativeArray<DetectorJobs.TargetPair> pairs, out NativeArray<RaycastHit> hits) &&
            pairs.Length > 0)
        {
            DetectorJobs.TargetPair pair = pairs[0];

            // Target
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(pair.TargetPosition, 0.25f);

            // Ray trace
            if (pair.CastIndex >= 0)
            {
                // A negative CastIndex means the pair has no raycast, so nothing is traced.
                RaycastHit hit = hits[pair.CastIndex];

                Vector3 origin;
                // If the ray origin cannot be reconstructed, the hit is drawn in gray from the
                // muzzle instead.
                if (hit.TryReconstructOrigin(pair.TargetPosition, out origin))
                {
                    Gizmos.DrawLine(origin, hit.point);
                }
                else
                {
                    Gizmos.color = Color.gray;
                    Gizmos.DrawLine(Muzzle.position, hit.point);
                }
            }
        }
    }
}
