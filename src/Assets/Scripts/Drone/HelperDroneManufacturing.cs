/*
 * Builds a replacement helper drone on a timer whenever the module has no drone. On the server,
 * Update starts a build at progress 0 once the module is empty and idle, and spawns the prefab
 * under the module pivot when progress reaches 1. Every instance, server or client, advances
 * progress locally each frame at a speed raised by production points drawn from the shared factory
 * group. Progress is sent over the network only when a build starts or ends, and it is saved only
 * while a build is running. A value of -1 means no build is running.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class HelperDroneManufacturing : NetworkBehaviour, IPersistentBehaviour<DataHelperDroneManufacturing>, IPersistentSaveCondition {
    [NotNull, SerializeField]
    private HelperDroneModule m_module;
    [FormerlySerializedAs("m_duration"), Tooltip("Manufacture duration in seconds (without any production points)"), SerializeField]
    private float m_baseDuration = 30f;
    [NotNull, SerializeField]
    private HelperDrone m_prefab;
    [SerializeField, RefType(typeof(IRunning))]
    private Object m_runTarget;
    [NotNull, Tooltip("Type of factory, used for production point allocations"), SerializeField]
    private FactoryType m_factoryType;
    [Tooltip("How many inherent production points the module has. To halve production time, same amount of production points must be provided by drillship"), SerializeField]
    private float m_productionPoints = 50f;
    [Tooltip("Production weight, how much production points to use relative to other production stations"), SerializeField]
    private float m_weight = 1f;

    public HelperDroneModule DroneModule => m_module;

    /// <summary>
    /// Dividing by the dev production multiplier shortens builds. For example, 30 seconds with a
    /// multiplier of 2 gives 15 seconds.
    /// </summary>
    public float BaseDuration => m_baseDuration / DevSettings.Instance.ProductionMultiplier;

    /// <summary>
    /// Speed factor of 1 or more; it is 1 while idle and is recomputed each frame while building.
    /// </summary>
    private float m_timeFfficiency;
    /// <summary>
    /// Negative means idle. Values from 0 to 1 are the fraction of the build done.
    /// </summary>
    private float m_progress = -1f;
    public bool IsManufacturing => m_progress >= 0f;
    public float Progress => Mathf.Clamp01(m_progress);
    /// <summary>
    /// For example, with BaseDuration 30 and an efficiency of 2, this gives 1/15, so a full build
    /// takes 15 seconds.
    /// </summary>
    public float ProgressPerSecond => 1f / BaseDuration * m_timeFfficiency;
    /// <summary>
    /// Uses the clamped Progress, so when idle it reports the time for a whole build at the current
    /// speed.
    /// </summary>
    public float RemainingTime => (1f - Progress) / ProgressPerSecond;

    public HelperDrone Prefab { get => m_prefab; set => m_prefab = value; }

    private IRunning m_running;
    private TrainProduction m_production;
    private TrainProduction.GroupInfo m_productionGroup;

    private void Awake() {
        m_running = (IRunning)m_runTarget;
        m_production = GetComponentInParent<TrainProduction>();
        // Resolves the production group once here. Update then draws points from it every frame,
        // so a TrainProduction must exist in a parent.
        m_productionGroup = m_production.GetOrCreate(m_factoryType);
    }

    private void Update() {
        // Builds start and finish only on the server, and only while the module holds no drone and
        // its deploy animation is at rest.
        if (NetworkServer.active && m_module.Drone == null && !m_module.Animation.IsAnimating) {
            if (!IsManufacturing) {
                SetProgress(0f);
                // Marks every dirty bit so clients receive the new state. Within this class, only
                // the start and end of a build are sent.
                SetDirtyBit(uint.MaxValue);
            } else if (Progress >= 1f) {
                // The new drone is parented to the pivot and handed to the module. The module's
                // Drone is then no longer null, so no new build starts until that drone is lost.
                m_module.SetDrone(Instantiate(m_prefab, m_module.Pivot.position, m_module.Pivot.rotation, m_module.Pivot));
                SetProgress(null);
                SetDirtyBit(uint.MaxValue);
            }
        }

        // Runs on clients too, so they advance progress between the rare syncs instead of
        // freezing.
        if (m_progress >= 0f) {
            // Each inherent production point matches one point from the group. With
            // m_productionPoints 50, receiving 50 gives 1 + 50/50 = 2, which doubles the speed and
            // halves the time.
            m_timeFfficiency = 1f + m_productionGroup.AllocateProductionPoints(m_weight) / m_productionPoints;
            m_progress = Mathf.Clamp01(m_progress + ProgressPerSecond * Time.deltaTime);
        } else {
            m_timeFfficiency = 1f;
        }

        if (m_running != null) {
            // The running flag is off at exactly 0 and at 1, so it is on only while a build is
            // part done.
            m_running.IsRunning = m_progress > 0f && m_progress < 1;
        }
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState) {
        var field = new SmallBitFieldBuffer();
        field.Write(m_progress >= 0f);
        // The flag takes one bit and progress takes 15 bits as a normalized value, so both fit in
        // one ushort. When idle, Progress is clamped to 0 before it is written.
        field.WriteUNorm(Progress, 15);
        writer.WriteUInt16((ushort)field.BitField.Bits);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState) {
        var field = new SmallBitFieldBuffer(reader.ReadUInt16());
        var isManufacturing = field.Read();
        var progress = field.ReadUNorm(15);
        // A cleared flag becomes null, so SetProgress stores -1 and the client also reads as idle.
        SetProgress(isManufacturing ? progress : null);
    }

    /// <summary>
    /// Null means idle and is stored as -1. Any value, including 0, starts or continues a build.
    /// </summary>
    public void SetProgress(float? progress) {
        m_progress = progress ?? -1f;
        if (progress.HasValue) {
            // Starting a build packs the module. The packing snaps instantly only when the deploy
            // and load poses match and no animation is playing; otherwise it animates.
            m_module.SetDeployState(false, m_module.DeployLoadPoseMatches && !m_module.Animation.IsAnimating);
        }
    }

    #region IPersistentBehaviour

    public bool ShouldSave() {
        // Idle modules write no save data. Load then sees a saved build only when one was in
        // progress.
        return m_progress >= 0f;
    }

    public void Save(DataHelperDroneManufacturing data) {
        data.Progress = Progress;
    }

    public void Load(DataHelperDroneManufacturing data) {
        SetProgress(data.Progress);
    }

    #endregion
}
