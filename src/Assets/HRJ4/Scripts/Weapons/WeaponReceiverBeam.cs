/*
 * Beam weapon that picks its targets with a detector attached at the muzzle. Awake builds the
 * filter evaluator and a target array sized by the beam count. Each FixedUpdate copies up to that
 * many detector targets into the array and clears stale slots. When the primary target under fire
 * changes, the new target id and the enemy team mask go to the detector. Firing applies stun, the
 * hit and an optional impulse to each stored target. The detector is registered again on enable,
 * team change and post-load, and removed on disable.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Beam weapon that continously hits a target. Supports only steady hits (hit information must not be changing too fast).
/// </summary>
public class WeaponReceiverBeam : WeaponReceiver, ITeamChangeNotify, IPersistentBehaviourPostLoad, IPersistent
{
#pragma warning disable 0169, 0414
    [NotNull, SerializeField]
    private Transform m_muzzle = null;

    [SerializeField, Tooltip("Targets that have this angle (in degrees) from the aiming axis have double the metric, targets that have angle*2 have triple the metric, etc... Set to zero to turn precision off.")]
    private float m_precisionAngle = 0f;

    [SerializeField]
    private float m_physicsImpulse = 0f;

    [SerializeField]
    private float m_distance = 30f;

    [SerializeField]
    private float m_leachRange = 50f;

    [SerializeField]
    private float m_coneAngle = 30f;

    [SerializeField]
    private float m_detectorRadius = 0.25f;

    [SerializeField]
    private float m_sightCastRadius = 0.15f;

    [SerializeField]
    private float m_stunDamage = 10f;

    [SerializeField]
    private int m_beamCount = 1;
#pragma warning restore 0169, 0414

    private DetectorHandle<TeslaFilterEvaluator> m_detector;
    private TeslaFilterEvaluator m_evaluator;

    /// <summary>
    /// Replaced in Awake by an array of m_beamCount entries, which caps how many targets are kept;
    /// a beam count of zero keeps none.
    /// </summary>
    private TargetInfo[] m_targets = EmptyArray<TargetInfo>.Value;
    /// <summary>
    /// Only the first m_targetCount entries are valid; entries past it are cleared each step.
    /// </summary>
    private int m_targetCount;

    [Validate("Beam count must be larger than zero")]
    protected bool ValidateBeamCount
    {
        get { return m_beamCount > 0; }
    }

    public int BeamCount
    {
        get { return m_beamCount; }
    }

    /// <summary>
    /// Number of actually hit targets (each has different index in the target array).
    /// </summary>
    public int TargetCount
    {
        get { return m_targetCount; }
    }

    /// <summary>
    /// Array of targets. Each valid element has different index.
    /// </summary>
    public ReadOnlySpan<TargetInfo> Targets
    {
        get { return m_targets.AsSpan(0, m_targetCount); }
    }

    public Transform Muzzle
    {
        get { return m_muzzle; }
    }

    [Display(84)]
    protected TeamMask DebugTeamMask
    {
        get { return m_evaluator.TeamMask; }
    }

    [Display(90)]
    protected DictionaryEnumerable<Target, string> DebugTargets
    {
        get { return m_detector.GetDebugTargets(); }
    }

    private void Awake()
    {
        // The enemy mask set here is recomputed in UpdateDetector, so team changes take effect
        // there.
        m_evaluator = new TeslaFilterEvaluator(m_distance, m_leachRange, m_precisionAngle, m_coneAngle, m_detectorRadius, m_sightCastRadius,
            TeamRelations.GetEnemies(Weapon.User.GetSelfTarget().Team));
        m_targets = new TargetInfo[m_beamCount];
    }

    private void OnEnable()
    {
        UpdateDetector();
    }

    private void OnDisable()
    {
        m_detector.Remove();
    }

    private void FixedUpdate()
    {
        int oldTargetCount = m_targetCount;
        m_targetCount = 0;

        // Targets are stored in the order the detector returns them. Entry 0 is the one used by
        // the single-target HitTest and by the target id check below.
        foreach (DetectorTargetEnumerator.Element e in m_detector.GetTargets())
        {
            if (m_targetCount >= m_targets.Length)
            {
                break;
            }

            SetTarget(m_targetCount, e.Target as Target, e.Hit);
            ++m_targetCount;
        }

        // For example, 3 old targets and 1 new one clear indices 1 and 2. When the count did not
        // shrink, the length is 0 and nothing is cleared.
        Array.Clear(m_targets, m_targetCount, Math.Max(0, oldTargetCount - m_targetCount));

        // update detector when a new target is set
        int targetInstanceId = Weapon.Trigger.IsFiring && m_targetCount > 0 && m_targets[0].Target != null ? m_targets[0].Target.GetInstanceID() : 0;

        // The detector is updated only when this id changes, not on every step.
        if (m_evaluator.CurrentTargetInstanceId != targetInstanceId)
        {
            m_evaluator.CurrentTargetInstanceId = targetInstanceId;
            UpdateDetector();
        }
    }

    protected override void OnFireInternal(in AmmoStats stats)
    {
        for (int targetIndex = 0; targetIndex < m_targetCount; ++targetIndex)
        {
            TargetInfo info = m_targets[targetIndex];

            if (HitTest(stats, info, out HitData hit))
            {
                if (m_stunDamage > 0f)
                {
                    // The stun is raised before the hit is applied through HitHelper.Apply.
                    hit.Root.Raise(new StunEvent(m_stunDamage, hit.Source.GetGameObject()));
                }

                HitHelper.Apply(ref hit, Weapon.netIdentity, true);

                // apply physics impulse
                if (m_physicsImpulse > 0f)
                {
                    Collider collider = hit.Collider as Collider;
                    float precision = float.MaxValue;
                    RaycastHit raycast = default;

                    // When the root has a precise collider, a ray from the muzzle along the hit
                    // direction, up to stats.Range, can refine which collider is pushed; otherwise
                    // the detected collider is used.
                    if (hit.Root.TryGetComponentSafe(out PreciseColliderBase precise) &&
                        HitHelper.CalculatePreciseHit(precise, new Ray(m_muzzle.transform.position, hit.Direction), stats.Range, ref raycast, ref precision) &&
                        raycast.collider != null)
                    {
                        collider = raycast.collider;
                    }

                    // Only non-kinematic rigidbodies are pushed, with an impulse of
                    // m_physicsImpulse along the hit direction.
                    if (collider != null && collider.attachedRigidbody != null && collider.attachedRigidbody.isKinematic == false)
                    {
                        collider.attachedRigidbody.AddForce(hit.Direction * m_physicsImpulse, ForceMode.Impulse);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Check first hit target.
    /// </summary>
    public override bool HitTest(in AmmoStats stats, out HitData result)
    {
        // With no targets, the default info has a null Target, so the call returns false and a
        // default result.
        return HitTest(stats, m_targetCount > 0 ? m_targets[0] : default, out result);
    }

    /// <summary>
    /// Check given target (with its data).
    /// </summary>
    public bool HitTest(in AmmoStats stats, in TargetInfo info, out HitData result)
    {
        // hit must remain steady
        if (info.Target != null && info.Target.IsActive)
        {
            // The direction comes from the user's aiming ray, not from the muzzle.
            result = new HitData(User, Weapon, info.Hit, User.AimingRay.direction, stats, root: info.HitRoot);

            // When the detector gave no collider, the target itself stands in. Its position is
            // used, the normal faces back along the direction, and the distance is measured from
            // the aim origin.
            if (result.Collider == null)
            {
                result.Collider = info.Target;
                result.Position = info.Target.transform.position;
                result.Normal = -result.Direction;
                result.Distance = Vector3.Distance(result.Position, Weapon.User.AimOrigin.Position);
            }

            return true;
        }

        result = default;
        return false;
    }

    private void SetTarget(int targetIndex, Target target, RaycastHit hit)
    {
        ref TargetInfo info = ref m_targets[targetIndex];
        Collider hitCollider = hit.collider;

        info.Target = target;
        info.Hit = hit;
        // Falls back to the target component when the raycast has no collider.
        info.HitRoot = HitData.GetHitRoot(hitCollider ? hitCollider : (Component)target);
    }

    private void UpdateDetector()
    {
        // Does nothing while disabled; OnEnable calls this again, so changes made while disabled
        // are applied then.
        if (isActiveAndEnabled)
        {
            m_evaluator.TeamMask = TeamRelations.GetEnemies(Weapon.User.GetSelfTarget().Team);
            m_detector.Update(m_muzzle, m_evaluator);
        }
    }

    public void OnTeamChanged()
    {
        UpdateDetector();
    }

    private void OnDrawGizmos()
    {
        // use sweep radius
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(m_muzzle.position, m_detectorRadius);
        }

        m_detector.DrawGizmoTargets(m_sightCastRadius, m_muzzle);
        m_detector.DrawGizmoBestTarget();
    }

    void IPersistentBehaviourPostLoad.PostLoad()
    {
        UpdateDetector();
    }

    /// <summary>
    /// Per-beam record of the detected target, the root object that receives events, and the raw
    /// hit.
    /// </summary>
    public struct TargetInfo
    {
        public Target Target;
        public GameObject HitRoot;
        public RaycastHit Hit;
    }
}
