/*
 * Aims and stretches a beam transform from its own position toward one target slot of a beam
 * receiver. If m_beamDuration is zero or less, the beam shows whenever that slot has a target.
 * Otherwise the component's enabled flag is the switch: a Fire event calls PlayBeamEffect, which
 * sets the lifetime and enables the component; OnEnable shows the beam; LateUpdate counts down and
 * disables; and OnDisable hides it. Fire events are also sent as an RPC, so remote copies play the
 * beam through HandleRpc.
 */
using Rock.Attributes;
using UnityEngine;

public class WeaponBeamEffect : WeaponEventReceiverBase
{
    [NotNull, SerializeField]
    private WeaponReceiverBeam m_beamReceiver;
    [NotNull, SerializeField]
    private Transform m_beam;
    [SerializeField, Tooltip("Beam index for multibeam weapons")]
    private int m_beamIndex;
    [SerializeField, Tooltip("Duration of the beam after fire, zero to show it always")]
    private float m_beamDuration = 0.1f;
    [SerializeField, Tooltip("Continuously update beam end position")]
    private bool m_continuousUpdate = true;
    [SerializeField, Tooltip("Distance beams should penetrate into colliders")]
    private float m_beamPenetration = 0.1f;

    private float m_lifeTime;

    [Validate("Beam contains scaling in it's hierarchy, this is not supported, remove scaling from parents")]
    protected bool ValidateBeamScale => Application.isPlaying || m_beam.lossyScale.NearEqual(Vector3.one, 0.0001f);

    [Display("Show Always (duration == 0)", 38)]
    [Tooltip("Whether to show the beam always when there is a target. Set beam duration to zero for this to be enabled.")]
    public bool ShowAlways => m_beamDuration <= 0;

    #region Unity lifecycle

    protected override void Awake()
    {
        base.Awake();
        // In timed mode the component subscribes to fire events and starts disabled, so the beam
        // stays hidden until the first shot.
        if (!ShowAlways)
        {
            m_beamReceiver.Weapon.Event += OnWeaponEvent;
            enabled = false;
        }
    }

    private void OnDestroy()
    {
        m_beamReceiver.Weapon.Event -= OnWeaponEvent;
    }

    private void OnEnable()
    {
        if (!ShowAlways)
        {
            m_beam.gameObject.SetActive(true);
        }
    }

    private void OnDisable()
    {
        m_beam.gameObject.SetActive(false);
        // In timed mode, clearing enabled here keeps the component off if the GameObject is
        // deactivated and then reactivated, so the beam does not come back without a new shot.
        if (!ShowAlways)
            enabled = false;
    }

    private void LateUpdate()
    {
        // In timed mode the lifetime counts down, and once it runs out while the beam is active,
        // disabling the component hides the beam through OnDisable. Example: a duration of 0.1 at
        // 60 fps lasts about six frames.
        if (ShowAlways)
            m_beam.gameObject.SetActive(TryGetTarget(out _));
        else if (m_lifeTime > 0)
            m_lifeTime -= Time.deltaTime;
        else if(m_beam.gameObject.activeInHierarchy)
            enabled = false;

        // Without continuous update, the beam keeps the end position set when it fired.
        if (m_continuousUpdate && TryGetTargetPosition(out var targetPos))
            UpdateBeamEnd(targetPos);
    }

    #endregion

    public override void HandleRpc()
    {
        PlayBeamEffect();
    }

    private void PlayBeamEffect()
    {
        if (TryGetTargetPosition(out var targetPos))
        {
            UpdateBeamEnd(targetPos);
            // Each shot resets the lifetime, so rapid fire keeps the beam visible without gaps.
            m_lifeTime = m_beamDuration;
            enabled = true;
        }
    }

    private void UpdateBeamEnd(Vector3 targetWorldPos)
    {
        // The beam's local Z axis points at the target, and its uniform scale equals the distance,
        // so a beam model one unit long on Z ends at the target.
        m_beam.rotation = Quaternion.LookRotation(targetWorldPos - m_beam.position);
        m_beam.localScale = Vector3.one * (targetWorldPos - m_beam.position).magnitude;
    }

    private void OnWeaponEvent(WeaponEventKind eventType, ref AmmoStats stats)
    {
        if (eventType == WeaponEventKind.Fire)
        {
            PlayBeamEffect();
            CallRpc(m_beamReceiver.Weapon);
        }
    }

    private bool TryGetTarget(out WeaponReceiverBeam.TargetInfo target)
    {
        if (m_beamIndex < m_beamReceiver.Targets.Length)
        {
            target = m_beamReceiver.Targets[m_beamIndex];
            // A slot can exist without a target, and that case counts as no target.
            return target.Target != null;
        }

        target = default;
        return false;
    }

    private bool TryGetTargetPosition(out Vector3 targetWorldPos, bool useDefaultPosition = false)
    {
        if (TryGetTarget(out var targetInfo))
        {
            // With a collider hit, the end is pushed past the hit point along the beam line.
            // Example: a hit 10 m away with 0.1 penetration ends at 10.1 m. Without a collider,
            // the end is the target's WorldAimPoint.
            targetWorldPos = targetInfo.Hit.collider != null
                ? targetInfo.Hit.point + (targetInfo.Hit.point - m_beam.position).normalized * m_beamPenetration
                : targetInfo.Target.WorldAimPoint;
            return true;
        }
        // The fallback end, 2 m along the parent's forward, is used only when the caller asks for
        // it and only for beam index 0.
        if (useDefaultPosition && m_beamIndex == 0)
        {
            targetWorldPos = m_beam.position + m_beam.transform.parent.forward * 2f;
            return  true;
        }
        targetWorldPos = default;
        return false;
    }

    private void OnDrawGizmos()
    {
        if(TryGetTargetPosition(out var targetPos))
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(m_beam.position, targetPos);
            Gizmos.DrawWireSphere(targetPos, 0.5f);
        }
    }
}
