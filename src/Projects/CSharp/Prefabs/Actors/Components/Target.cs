using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Something enemies, turrets and drones aim at: its team, tags, aim point and radius.
/// While active it is kept in <see cref="TargetStorage"/>, where the detectors find it.
/// </summary>
[DisallowMultipleComponent]
public class Target : NetworkBehaviour, ITeamChangeNotify
{
    [SerializeField, Tooltip("Team of the target, found in the parents when not set")]
    private Team m_team;
    [SerializeField, EnumFlag, Tooltip("Kind of the target; the two low bits are its priority for enemies (1 highest, 0 lowest)")]
    private TargetTags m_flags;
    [SerializeField, Tooltip("Aim point in local space")]
    private Vector3 m_aimPoint;
    [SerializeField]
    private float m_radius = 0.5f;
    [SerializeField, Tooltip("Detectors prefer targets of higher priority")]
    private float m_priority;
    [SerializeField, Tooltip("Projectiles are detected only by detectors targeting projectiles")]
    private bool m_isProjectile;

    private TargetHandle m_handle;

    public Team Team => m_team;
    public TargetTags Flags => m_flags;
    public float Radius => m_radius;
    public Vector3 LocalAimPoint => m_aimPoint;
    public Vector3 WorldAimPoint => transform.TransformPoint(m_aimPoint);

    /// <summary>
    /// Whether the target is in the storage, i.e. enabled and (for a target with health) alive.
    /// </summary>
    public bool IsActive => m_handle.IsValid;

    protected void Awake()
    {
        if (m_team == null)
            m_team = GetComponentInParent<Team>();
    }

    protected void OnEnable()
    {
        AddTarget();
    }

    protected void OnDisable()
    {
        RemoveTarget();
    }

    protected void OnDestroy()
    {
        RemoveTarget();
    }

    public void SetLocalAimPoint(Vector3 aimPoint, float radius)
    {
        m_aimPoint = aimPoint;
        m_radius = radius;
        if (IsActive)
            AddTarget();
    }

    public void OnTeamChanged()
    {
        if (IsActive)
            AddTarget();
    }

    /// <summary>
    /// Adds the target to the storage, or updates its data there.
    /// </summary>
    protected void AddTarget()
    {
        m_handle.Update(new TargetData
        {
            Transform = transform,
            LocalOffset = m_aimPoint,
            Settings = new TargetSettings
            {
                InstanceId = GetInstanceID(),
                TeamId = m_team,
                Flags = m_flags,
                Priority = m_priority,
                Radius = m_radius,
                IsProjectile = m_isProjectile,
            },
        });
    }

    protected void RemoveTarget()
    {
        m_handle.Remove();
    }
}
