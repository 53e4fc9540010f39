/*
 * Scene-wide instance, registered with TrackingHandler while enabled, that keeps an InventoryGroup
 * holding the inventories of connected, awake quest players and derives eruption warning progress
 * from the island's eruption state. Update rebuilds the group only when the ordered list of
 * eligible inventories differs from what it holds. EruptionWarningProgress is recomputed lazily,
 * only when the island state or normalized time has changed since the last read, and the other
 * eruption progress properties are derived from it.
 */
using Rock;
using Rock.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class QuestSceneBinding : MonoBehaviour
{
    private InventoryGroup m_group;

    private Progress m_eruptionWarningProgress;
    private IslandState m_currentState;
    private float m_currentStateProgress;

    [Tooltip("How much time before eruption is eruption event triggered")]
    public float EruptionWarningPeriod = 100.0f;

    public Submarine Submarine;
    public Collider SubmarineInterior;
    public Collider SubmarineInteriorTop;
    public DoorUseAnimation SubmarineDoor;
    public PatrolPath SubmarinePathInside;
    public PatrolPath SubmarinePathOutside;
    public GameObject Captain;

    [Tooltip("Task which handles eruption during various other tasks")]
    public TaskPreconditions Preconditions;

    public InventoryGroup InventoryGroup => m_group;
    public Progress EruptionWarningProgress
    {
        get
        {
            UpdateEruptionWarningProgress();
            return m_eruptionWarningProgress;
        }
    }

    /// <summary>
    /// Passes the eruption length in whole seconds as the step count, so this covers the last part
    /// of the warning window.
    /// </summary>
    public Progress EruptionProgress => EruptionWarningProgress.GetLastStepsProgress((int)Island.Current.EruptionState.LengthSeconds);
    public Progress EruptionProgressContinuous => Progress.Continuous(EruptionProgress.NormalizedProgress);

    public bool IsEruptionWarning => !EruptionWarningProgress.IsCompleted;

    public static QuestSceneBinding Instance => TrackingHandler<QuestSceneBinding>.Instance;

    private void Awake()
    {
        // Created in Awake so the group exists before OnEnable first fills it.
        m_group = gameObject.GetOrAddComponent<InventoryGroup>();
    }

    private void OnEnable()
    {
        TrackingHandler<QuestSceneBinding>.AddInstance(this);
        UpdateGroupInventory();
    }

    private void OnDisable()
    {
        // Empties the group so a disabled binding holds no player inventories.
        m_group.RemoveAll();
        TrackingHandler<QuestSceneBinding>.RemoveInstance(this);
    }

    private void Update()
    {
        UpdateGroupInventory();
    }

    private void UpdateEruptionWarningProgress()
    {
        var state = Island.CurrentState;
        var time = Island.CurrentNormalizedTime;

        if (m_currentState != state || m_currentStateProgress != time)
        {
            m_currentState = state;
            m_currentStateProgress = time;

            var erupionState = Island.Current.EruptionState;

            var progress = Island.CalculateProgress(erupionState, erupionState, erupionState.LengthSeconds, -EruptionWarningPeriod, float.MaxValue);
            // Whole seconds spanning the warning period plus the eruption length; e.g. a 60 s
            // eruption with the default 100 s warning gives 160 discrete steps.
            var progressSeconds = (int)(erupionState.LengthSeconds + EruptionWarningPeriod);

            m_eruptionWarningProgress = Progress.Discrete(progress * progressSeconds, progressSeconds);
        }
    }

    private void UpdateGroupInventory()
    {
        var players = QuestPlayerBinding.Players;

        if (IsGroupInventoryDirty(m_group.Inventories, players))
        {
            m_group.RemoveAll();

            foreach (var player in players)
            {
                if (!player.IsConnectedAndAwake)
                    continue;

                m_group.Add(player.Inventory);
            }
        }
    }

    private static bool IsGroupInventoryDirty(ListReader<Inventory> inventories, OrderedHashSet<QuestPlayerBinding>.Reader players)
    {
        int index = 0;

        foreach (var player in players)
        {
            if (!player.IsConnectedAndAwake)
                continue;

            // Compares position by position, so the same inventories in a different order still
            // count as dirty.
            if (inventories.At(index++) != player.Inventory)
                return true;
        }

        // Catches stored inventories beyond the last eligible player, e.g. after the last player
        // in the list disconnects.
        return index != inventories.Count;
    }
}
