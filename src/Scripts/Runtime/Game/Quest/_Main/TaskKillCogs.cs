/*
 * Counts player-team kills of tagged enemies, optionally limited to listed weapons. The running
 * total is packed into a bit range of the quest's Stage integer, so it persists with the quest.
 * UpdateBitData sizes that range from the root Count, and KillCount reads and writes through the
 * resulting mask. Each progress update adds kills logged since the quest's last update frame and
 * clamps the total to Count. It then reports progress, or a not-found text when no active matching
 * enemy sits on a hostile train at any landing site.
 */
using System;
using Rock;
using Rock.Serialization;
using UnityEngine;
using UnityEngine.Networking;

///<summary> Kills the specified amount of Arguments.EnemyTypes.</summary>
public class TaskKillCogs : TaskScript<TaskKillCogs.Arguments>
{
    [Serializable]
    public struct Arguments
    {
        public ToolItemDefinition[] AllowedWeapons;
        public TargetTags EnemyTypes;
        public int Count;
    }

    [NotNull, SerializeField][Tooltip("Text showing progress of killing the given enemy type")]
    private TaskDescription m_killEnemiesText;
    [SerializeField][Tooltip("Text shown when no enemies of the given type can be found in the quest area, if left unassigned, the check will be skipped")]
    private TaskDescription m_enemiesNotFound;
    /// <summary>
    /// Index of the lowest Stage bit used for the kill count; the bits above it up to StageBitEnd
    /// are reserved.
    /// </summary>
    [SerializeField] private int m_stageBitStart;

    private int m_neededBits;
    private int m_stageMask;

    [Display(30)]
    public int NeededBits => m_neededBits;
    [Display(36)]
    public int StageBitEnd => m_stageBitStart + m_neededBits - 1;
    /// <summary>
    /// The upper bound of 30 keeps the packed range below bit 31 of the int.
    /// </summary>
    [Validate("Stage bit start and end must both be in range of 0 and 30 inclusive")]
    public bool ValidateBitSettings => m_stageBitStart >= 0 && StageBitEnd <= 30;

    public int KillCount
    {
        // Example: start 4 and Count 10 give a 4-bit mask of 0xF0. A Stage of 0x35 then reads as
        // (0x35 & 0xF0) >> 4 = 3.
        get => (QuestBehaviour.Quest.Stage & m_stageMask) >> m_stageBitStart;
        set
        {
            // The range is cleared first, and the shifted value is masked, so the other Stage bits
            // stay as they were. Example: with the mask 0xF0, writing 12 stores 0xC0 in the range.
            QuestBehaviour.Quest.Stage = (QuestBehaviour.Quest.Stage & ~m_stageMask) | ((value << m_stageBitStart) & m_stageMask);
        }
    }

    /// <summary>
    /// Recomputing here and in Awake keeps the displayed bit range and the runtime mask in step
    /// with the current Count.
    /// </summary>
    private void OnValidate()
    {
        UpdateBitData();
    }

    private void Awake()
    {
        UpdateBitData();
    }

    protected override bool OnUpdateProgress(in Arguments args)
    {
        var killCount = UpdateKillCount(args);
        // While the not-found text is assigned and no matching enemy exists, the step returns
        // false even if the kill count has already reached Count.
        if (m_enemiesNotFound != null && !EnemiesAvailable(args.EnemyTypes))
        {
            Actions.Add(m_enemiesNotFound, Progress.Discrete(killCount, args.Count));
            return false;
        }

        Actions.Add(m_killEnemiesText, Progress.Discrete(killCount, args.Count));
        return killCount >= args.Count;
    }

    private void UpdateBitData()
    {
        // Holds Count in the fewest bits. Example: Count 10 has floor log2 3, so 4 bits, mask
        // 0b1111.
        m_neededBits = MathUtil.GetLog2Floor(GetRootArguments().Count) + 1;
        m_stageMask = (1 << m_neededBits) - 1;
        m_stageMask <<= m_stageBitStart;
    }

    private int UpdateKillCount(in Arguments args)
    {
        var oldKills = KillCount;
        // Clamping to Count keeps the stored value inside the bit range. Example: Count 10, 9 old
        // kills and 3 new kills store 10.
        var newKills = Math.Min(args.Count, oldKills + GetNewKills(args.AllowedWeapons.OrEmpty(), args.EnemyTypes));
        // Stage is written only when the count actually changed.
        if (newKills != oldKills)
        {
            KillCount = newKills;
        }

        return newKills;
    }

    private bool EnemiesAvailable(TargetTags matchTags)
    {
        foreach (var landingSite in TrackingBehaviour<LandingSite>.Instances)
        {
            if (landingSite.Train == null) continue;
            var trainCrew = landingSite.Train.Wagons.Crew;
            // Only crews on teams hostile to the player are considered.
            if (!trainCrew.Team.IsEnemyOf(TeamId.Player)) continue;
            foreach (var crew in trainCrew.Crew)
            {
                var target = crew.Value.Target;
                if (!target.IsActive) continue;
                // A zero tag filter accepts any active target.
                if (matchTags != 0 && (target.Flags & matchTags) == 0) continue;
                return true;
            }
        }

        return false;
    }

    private int GetNewKills(ArrayReader<ToolItemDefinition> allowedWeapons, TargetTags enemyTypes)
    {
        // Kills are counted only when the first quest state's player is the current context
        // player; for anyone else this returns 0.
        if (QuestBehaviour.Quest.Manager.States[0].Player != QuestActions.Context.Player) return 0;
        var killCount = 0;
        // The window runs from the quest's last update frame to the previous frame, so each logged
        // kill is added once.
        var logEntries = TrackingBehaviour<EnemyKillLog>.Instance.AsSpan(QuestBehaviour.Quest.LastUpdateFrame, Time.frameCount - 1);
        foreach (var entry in logEntries)
        {
            if (entry.KillerTeam != TeamId.Player) continue;
            // An empty weapon list accepts any weapon.
            if (allowedWeapons.Count > 0 && !allowedWeapons.Contains(entry.KillingWeapon)) continue;
            if (enemyTypes != 0 && (enemyTypes & entry.EnemyTags) == 0) continue;
            killCount++;
        }

        return killCount;
    }
}
