/*
 * Sends drillship analytics from the server while the drillship's crew is player-owned. A
 * "DrillshipDestroyed" record is sent when the drillship's DeathEvent fires, and a
 * "DrillshipClaimed" record when the team-change notification calls OnTeamChanged. Both paths need
 * GameAnalytics to be active and the analytics option to be on. The death subscription is held
 * only between OnEnable and OnDisable.
 */
using UnityEngine;
using UnityEngine.Networking;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using JetBrains.Annotations;
using GameAnalyticsSDK.Wrapper;

public class GameAnalyticsDrillshipEvents : MonoBehaviour, ITeamChangeNotify
{
    [NotNull] [SerializeField] private GameObjectEvents m_drillshipEvents;
    [NotNull] [SerializeField] private Train m_train;

    EventInstance<DeathEvent> m_death = null;

    void OnEnable()
    {
        if (Options.Instance.Analytics)
        {
            m_death = m_drillshipEvents.GetEvent<DeathEvent>();
            m_death.Subscribe(OnDeath);
        }
    }

    void OnDisable()
    {
        if (!m_death.IsNull)
        {
            m_death.Unsubscribe(OnDeath);
        }
    }

    private void OnDeath(DeathEvent drillshipDeath)
    {
        if (GameAnalytics.IsActive)
        {
            if (Options.Instance.Analytics)
            {
                if (NetworkServer.active)
                {
                    // Drillships whose crew is not player-owned produce no record.
                    if (m_train.Wagons.Crew.IsPlayerOwned)
                    {
                        using (GameAnalytics.TmpCustomFields.Temporary())
                        {
                            // Packs the two-dimensional travel position into x and z and uses y as
                            // an on-surface flag; for example, travel position (12, 5) on the
                            // surface is sent as (12, 1, 5).
                            GameAnalytics.TmpCustomFields.Add("TravelPosition", JsonUtility.ToJson(new Vector3(m_train.TravelPosition.x, m_train.IsOnSurface ? 1 : 0, m_train.TravelPosition.y)));
                            GameAnalytics.TmpCustomFields.Add("IslandState", Island.CurrentState.name);
                            // Quest names come from the local player, not from the drillship.
                            GameAnalytics.TmpCustomFields.Add("Quests", GetActiveQuestNames());

                            GameAnalyticsEventData data = new GameAnalyticsEventData
                            {
                                custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields),
                                event_id = "DrillshipDestroyed"
                            };
                            GameAnalyticsSender.AddData(ref data);
                        }
                    }
                }
            }
        }
    }

    string GetActiveQuestNames()
    {
        // Reads the GameAnalyticsQuests component on Player.Local; when it is absent, the
        // explanatory text below is sent as the field value in place of quest names.
        if (Player.Local.TryGetComponent<GameAnalyticsQuests>(out var questComponent))
        {
            return questComponent.GetActiveQuestsNames();
        }

        return "Couldn't locate Game analytics quest component on the player";
    }

    /// <summary>
    /// Called through ITeamChangeNotify; records the drillship's core and its location's name at
    /// the moment the team changes.
    /// </summary>
    public void OnTeamChanged()
    {
        if (GameAnalytics.IsActive)
        {
            if (Options.Instance.Analytics)
            {
                if (NetworkServer.active)
                {
                    if (m_train.Wagons.Crew.IsPlayerOwned)
                    {
                        using (GameAnalytics.TmpCustomFields.Temporary())
                        {
                            GameAnalytics.TmpCustomFields.Add("Core", m_train.Upgrades.Core.name);
                            GameAnalytics.TmpCustomFields.Add("Landing", m_train.Location.name);

                            GameAnalyticsEventData data = new GameAnalyticsEventData
                            {
                                custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields),
                                event_id = "DrillshipClaimed"
                            };
                            GameAnalyticsSender.AddData(ref data);
                        }
                    }
                }
            }
        }
    }
}
