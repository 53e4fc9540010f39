/*
 * Configures a detector for the Cog team, aimed at that team's enemies, and registers it with the
 * shared detector storage while the component is enabled. Awake fills the evaluator struct with
 * defaults. OnEnable pushes the evaluator with the eye transform, and OnDisable removes the entry
 * and invalidates the handle. SetParameters rewrites the stored evaluator at runtime but only
 * resends it while the detector is registered. Gizmos read results back through the same handle.
 */
using UnityEngine;
using Unity.Mathematics;
using Unity.Jobs;
using NotNull = JetBrains.Annotations.NotNullAttribute;

public class CogTargetDetector : MonoBehaviour
{
    [@NotNull]
    [SerializeField, Tooltip("Transform representing the detector, for example eyes")]
    private Transform m_transform;
    [SerializeField, Tooltip("Local offset relative to transform")]
    private Vector3 m_transformOffset = new Vector3(0.0f, 0.0f, 0.0f);
    [SerializeField]
    private float m_agentRadius = 0.5f;
    [SerializeField, Tooltip("Targets with any of following tags will be detected")]
    private TargetTags m_targetTags = TargetTags.All;
    [SerializeField]
    private bool m_targetProjectiles;

    /// <summary>
    /// This is a struct handle whose Update and Remove assign its inner handle, so they must be
    /// called on this field directly for the change to persist.
    /// </summary>
    private DetectorHandle<CogFilterEvaluator> m_detector;
    private CogFilterEvaluator m_evaluator;

    /// <summary>
    /// DEBUG property in inspector
    /// Total number of target queries done last frame in the detector system
    /// </summary>
    [Display(Tooltip = "Total number of target queries done last frame in the detector system")]
    protected int TotalQueries => DetectorStorage<CogFilterEvaluator>.TotalTargets;

    /// <summary>
    /// DEBUG property in inspector
    /// Total number of raycasts done last frame in the detector system
    /// </summary>
    [Display(Tooltip = "Total number of raycasts done last frame in the detector system")]
    protected int TotalRaycasts => DetectorStorage<CogFilterEvaluator>.CalculateTotalRaycastCount();

    /// <summary>
    /// DEBUG property in inspector.
    /// Displays debug info about all targets
    /// </summary>
    [Display]
    protected DictionaryEnumerable<Target, string> DebugTargets => m_detector.GetDebugTargets();

    /// <summary>
    /// Returns a copy of the handle struct, so calling Update or Remove on the result does not
    /// change m_detector here.
    /// </summary>
    public DetectorHandle<CogFilterEvaluator> Handle => m_detector;
    public Transform LookTransform => m_transform;
    public Vector3 Offset => m_transformOffset;
    public float AgentRadius => m_agentRadius;


    private void Awake()
    {
        m_evaluator.LocalOffset = m_transformOffset;
        m_evaluator.Range = 40.0f;
        // cos(π/2) is about 0. That is the same value SetParameters would derive from a 180° view
        // angle.
        m_evaluator.MinDot = Mathf.Cos(0.5f * Mathf.PI);
        m_evaluator.FeelDistance = 5.0f;
        m_evaluator.SightCastRadius = 0.5f;
        m_evaluator.AgentRadius = m_agentRadius;
        m_evaluator.TeamMask = TeamRelations.GetEnemies(TeamId.Cog);
        m_evaluator.CurrentTargetInstanceId = 0;
        m_evaluator.TargetProjectiles = m_targetProjectiles;
        m_evaluator.TargetTags = m_targetTags;
    }

    /// <summary>
    /// Awake has already run, so the evaluator is complete before it is first stored. With an
    /// invalid handle, this Update adds a new storage entry.
    /// </summary>
    private void OnEnable()
    {
        m_detector.Update(m_transform, m_evaluator);
    }

    private void OnDisable()
    {
        // Resets the handle to invalid, so the next OnEnable registers a fresh entry and
        // SetParameters stops forwarding until then.
        m_detector.Remove();
    }

    public void SetParameters(TeamMask detectionMask, float viewDistance, float viewAngle, float feelDistance, float sightCastRadius, int currentTargetInstanceId)
    {
        // viewAngle is the full cone and is halved here. For example, 90° becomes cos(45°) ≈
        // 0.707.
        float minDot = Mathf.Cos(Mathf.Deg2Rad * viewAngle * 0.5f);

        // Floats are compared exactly, so a caller passing identical values every frame skips the
        // storage update entirely.
        if (m_evaluator.TeamMask == detectionMask &&
            m_evaluator.Range == viewDistance &&
            m_evaluator.MinDot == minDot &&
            m_evaluator.FeelDistance == feelDistance &&
            m_evaluator.SightCastRadius == sightCastRadius &&
            m_evaluator.CurrentTargetInstanceId == currentTargetInstanceId &&
            m_evaluator.TargetProjectiles == m_targetProjectiles)
        {
            return;
        }

        m_evaluator.TeamMask = detectionMask;
        m_evaluator.Range = viewDistance;
        m_evaluator.MinDot = minDot;
        m_evaluator.FeelDistance = feelDistance;
        m_evaluator.SightCastRadius = sightCastRadius;
        m_evaluator.CurrentTargetInstanceId = currentTargetInstanceId;
        // While the component is disabled, the new values stay only in m_evaluator and reach
        // storage on the next OnEnable.
        if (m_detector.IsValid)
        {
            m_detector.Update(m_transform, m_evaluator);
        }
    }

    private void OnDrawGizmos()
    {
        // In edit mode no detector is registered, so only the configured eye position and agent
        // radius are shown.
        if (!Application.isPlaying)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(m_transform.TransformPoint(m_transformOffset), m_agentRadius);
        }

        // Passes this component's own transform, not m_transform, for the fallback line.
        // DrawGizmoTargets draws nothing when the handle yields no targets.
        m_detector.DrawGizmoTargets(m_evaluator.SightCastRadius, transform, m_transformOffset);
        m_detector.DrawGizmoBestTarget();
    }
}
