/*
 * Keeps a short rolling log of kills of targets that are enemies of the player team, so other code
 * can ask which such kills happened in a range of frames. It subscribes to the global kill event
 * while enabled and turns each qualifying kill into an Entry holding the weapon, the killer's
 * team, the target tags and the time. Entries are only appended, so they stay in time and frame
 * order. Stale entries are skipped through an index and removed in batches rather than one at a
 * time.
 */
using UnityEngine;

public class EnemyKillLog : TrackingBehaviour<EnemyKillLog>
{
    public struct Entry
    {
        public ToolItemDefinition KillingWeapon;
        public TeamId KillerTeam;
        public TargetTags EnemyTags;
        public float Time;
        public int FrameIndex;

        /// <summary>
        /// Weapon and team are resolved only when the killer has a Weapon component. A null killer
        /// or one without a Weapon leaves KillingWeapon null and KillerTeam at TeamId.None.
        /// </summary>
        public Entry(GameObject killer, TargetTags targetFlags)
        {
            KillingWeapon = null;
            KillerTeam = TeamId.None;

            if (killer != null && killer.TryGetComponent(out Weapon weapon))
            {
                KillingWeapon = weapon.Item;

                if (weapon.User != null)
                    KillerTeam = weapon.User.GetSelfTarget().Team;
            }

            EnemyTags = targetFlags;
            Time = UnityEngine.Time.time;
            FrameIndex = UnityEngine.Time.frameCount;
        }
    }

    [SerializeField, Tooltip("For how long the log should track events into the past")]
    private float m_logDurationSeconds = 15;

    private ArrayList<Entry> m_recentlyKilled = new ArrayList<Entry>(256);
    /// <summary>
    /// Index of the first entry still inside the time window. Entries before it are stale but
    /// remain in the list until RemoveOutdatedEntries compacts it.
    /// </summary>
    private int m_firstFreshIndex;

    protected override void OnEnable()
    {
        base.OnEnable();
        Health.KillEvent.Subscribe(OnKillEvent);
    }

    protected override void OnDisable()
    {
        Health.KillEvent.Unsubscribe(OnKillEvent);
        base.OnDisable();
        // Clearing here means that re-enabling starts from an empty log rather than one with a gap
        // in it.
        m_recentlyKilled.Clear();
        m_firstFreshIndex = 0;
    }

    /// <summary>
    /// Finds the first entry that is inside the time window and at or after fromFrame, then extends
    /// the slice while FrameIndex stays at or below toFrame. This relies on entries being appended
    /// in order. It returns an empty span if nothing matches.
    /// </summary>
    public System.ReadOnlySpan<Entry> AsSpan(int fromFrame, int toFrame)
    {
        float minTime = UnityEngine.Time.time - m_logDurationSeconds;

        for (int i = 0; i < m_recentlyKilled.Count; i++)
        {
            if (m_recentlyKilled[i].Time >= minTime && m_recentlyKilled[i].FrameIndex >= fromFrame)
            {
                int endIndex = i;

                while (endIndex < m_recentlyKilled.Count && m_recentlyKilled[endIndex].FrameIndex <= toFrame)
                    endIndex++;

                return m_recentlyKilled.AsReadOnlySpan().Slice(i, endIndex - i);
            }
        }

        return System.ReadOnlySpan<Entry>.Empty;
    }

    private void OnKillEvent(KillEvent evt)
    {
        Target target = evt.KilledHealth.Target;

        if (target != null && target.IsEnemy(TeamId.Player))
        {
            // Pruning runs before each append, so the list only shrinks when kills arrive.
            RemoveOutdatedEntries();
            m_recentlyKilled.Add(new Entry(evt.Killer, target.Flags));
        }
    }

    private void RemoveOutdatedEntries()
    {
        float minTime = UnityEngine.Time.time - m_logDurationSeconds;

        while (m_firstFreshIndex < m_recentlyKilled.Count && m_recentlyKilled[m_firstFreshIndex].Time < minTime)
            m_firstFreshIndex++;

        // Compacts only once the stale prefix is at least as long as the fresh tail, which spreads
        // the cost of shifting. For example, with 10 entries and index 6, the 4 fresh entries are
        // no more than 6, so 6 are removed. With index 3, there are 7 fresh entries, so nothing is
        // removed.
        if (m_recentlyKilled.Count - m_firstFreshIndex <= m_firstFreshIndex)
        {
            m_recentlyKilled.RemoveAt(0, m_firstFreshIndex);
            m_firstFreshIndex = 0;
        }
    }
}
