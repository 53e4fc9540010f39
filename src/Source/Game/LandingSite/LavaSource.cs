/*
 * Tracks lava sources and whether each one is still active. The active count across all tracked
 * instances drives achievements and the win condition. Deactivate does nothing on an already
 * inactive source. Otherwise it clears the flag, raises the static Deactivated event and awards
 * the achievement for the remaining count. When no sources remain, it may award the no-tutorial
 * win, sends an analytics completion event and closes all game windows.
 */
using UnityEngine;
using UnityEngine.Networking;

public class LavaSource : TrackingBehaviour<LavaSource>
{
    public static event System.Action<LavaSource> Deactivated;

    public bool IsSourceActive => m_isActive;

    [SerializeField]
    private bool m_isActive = true;

    [SerializeField]
    [Tooltip("Lava source index")]
    int m_index = 0;

    [SerializeField]
    LavaSourceKind m_kind = LavaSourceKind.Instant;

    public int Index => m_index;

    public LavaSourceKind Kind => m_kind;

    void Awake()
    {
        SetSourceActive(m_isActive);
    }

    [Button]
    public void Deactivate()
    {
        if (!IsSourceActive)
        {
            return;
        }

        // The flag is cleared before the event and the count, so listeners and
        // GetActiveSourceCount already see this source as inactive.
        SetSourceActive(false);
        Deactivated?.Invoke(this);

        TriggerAchievements();

        if (CheckWinCondition())
        {
            // Server only, and only if the local player has no quest that counts as taken.
            if (NetworkServer.active && !DidPlayerTookQuests())
            {
                Achievements.WinNoTutorial.SetCompletedForAll();
            }

            if (GameAnalyticsSDK.GameAnalytics.IsActive && Options.Instance.Analytics && NetworkServer.active)
            {
                // The score is the local player's play-time stat truncated to int. It is 0 when
                // the stat asset is missing or the local player has no PlayerStats.
                int score = RuntimeAssetCache<CommonStats>.Instance.PlayTime != null
                         && Player.Local.TryGetComponent(out PlayerStats playerStats)
                  ? (int)playerStats.Stats.GetValueOrDefault(RuntimeAssetCache<CommonStats>.Instance.PlayTime, 0f)
                  : 0;

                Debug.Log($"Sending GA event: Completed - Zalrotec, score: {score}");
                GameAnalyticsSDK.GameAnalytics.NewProgressionEvent(GameAnalyticsSDK.GAProgressionStatus.Complete, "Zalrotec", score);
            }

            UiScreenManager<GameWindowManager>.Instance.CloseAll();
        }
    }

    /// <summary>
    /// Returns true at the first non-event quest, in any manager state, that has left Inactive and
    /// is not skipped. Returns false when the local player has no PlayerQuestManager.
    /// </summary>
    private static bool DidPlayerTookQuests()
    {

        if (Player.Local.TryGetComponentSafe(out PlayerQuestManager playerQuestManager))
        {
            foreach (QuestManagerState questManagerState in playerQuestManager.States)
            {
                foreach (QuestRuntime quest in questManagerState.Manager.Quests)
                {
                    if (!quest.Quest.IsEvent && quest.State != QuestState.Inactive && !quest.IsSkipped)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public void SetSourceActive(bool isActive)
    {
        m_isActive = isActive;
    }

    public static bool CheckWinCondition()
    {
        return GetActiveSourceCount() == 0;
    }

    /// <summary>
    /// On the server, each remaining count maps to one achievement: 3 to Silence1, 2 to Silence2, 1
    /// to Silence3 and 0 to Zalrotec. Any other count awards nothing.
    /// </summary>
    public static void TriggerAchievements()
    {
        if (NetworkServer.active)
        {
            int number = GetActiveSourceCount();

            if (number == 3)
            {
                Achievements.Silence1.SetCompletedForAll();
            }

            if (number == 2)
            {
                Achievements.Silence2.SetCompletedForAll();
            }

            if (number == 1)
            {
                Achievements.Silence3.SetCompletedForAll();
            }

            if (number == 0)
            {
                Achievements.Zalrotec.SetCompletedForAll();
            }
        }
    }

    public static int GetActiveSourceCount()
    {
        int activeCount = 0;
        foreach (var instance in Instances)
        {
            if (instance.IsSourceActive)
            {
                activeCount++;
            }
        }

        return activeCount;
    }
}
