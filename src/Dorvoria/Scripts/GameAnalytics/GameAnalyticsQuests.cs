/*
 * Reports quest progress on the server to analytics. OnQuestChanged turns each quest state change
 * into a progression event, which goes both to the GameAnalytics SDK and into GameAnalyticsSender.
 * TryGetStatus keeps m_activeQuests in step: a quest enters on Active and leaves on Completed,
 * Aborted or Failed. OnDeath counts deaths per active quest, and Save/Load carry those counts. A
 * list of active quest names goes out at Start, and once more at game end from whichever of
 * OnRemoved or OnDisable runs first.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rock.Persistence;
using Rock.Scheduler;
using UnityEngine;
using UnityEngine.Networking;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using UnityEngine.SceneManagement;

public class GameAnalyticsQuests : MonoBehaviour, IPersistentBehaviour<DataQuestAnalytics>, ITrackingHandlerCallback<QuestManager>
{
	[SerializeField, NotNull]
	private GameObjectEvents m_playerEvents;
		
	private EventInstance<PlayerFullDeathEvent> m_fullDeathEvent;

	/// <summary>
	/// Quest object to the number of full player deaths since that quest last became Active.
	/// </summary>
	private Dictionary<GameObject, int> m_activeQuests = new Dictionary<GameObject, int>();

	private bool m_isServer;
	/// <summary>
	/// Arms the single end-of-game snapshot; OnEnable and OnAdded set it, and the first sender
	/// clears it.
	/// </summary>
	private bool m_sendEndEvent;

	public string GetActiveQuestsNames()
	{
		return m_activeQuests
			.Where(s => s.Key != null)
		    .Select(s => s.Key.name)
		    .JoinStringOrDefault(", ", "none");
	}

	private void OnEnable()
	{
		if (NetworkServer.active)
		{
			TrackingHandler<QuestManager>.Subscribe(this, true);
			QuestRuntime.QuestChanged += OnQuestChanged;
			m_fullDeathEvent = m_playerEvents.GetEvent<PlayerFullDeathEvent>();
			m_fullDeathEvent.Subscribe(OnDeath);
			m_isServer = true;
			m_sendEndEvent = true;
		}
	}

	private void OnDisable()
	{
		if (m_isServer)
		{
			TrackingHandler<QuestManager>.Unsubscribe(this, true);
			QuestRuntime.QuestChanged -= OnQuestChanged;
			m_fullDeathEvent.Unsubscribe(OnDeath);

			// Clearing the flag before sending keeps this path and OnRemoved from both reporting
			// the same game end.
			if (m_sendEndEvent && SceneManager.GetActiveScene().path == GameConstants.IslandScenePath && GameAnalytics.IsActive && Options.Instance.Analytics)
			{
				m_sendEndEvent = false;
				SendActiveQuests("QuestsOnGameEnd");
			}
		}

		// Runs on clients too; after a re-enable the map stays empty until Load or new Active
		// changes fill it.
		m_activeQuests.Clear();
	}

	private void Start()
	{
		if (GameAnalytics.IsActive && Options.Instance.Analytics && NetworkServer.active)
		{
			SendActiveQuests("QuestsOnGameStart");
		}
	}

	private void OnQuestChanged(QuestChangedEvent obj)
	{
		// TryGetStatus runs before the IsEvent check, so event quests still enter and leave
		// m_activeQuests and count deaths; they are only left out of the report.
		if (!GameAnalytics.IsActive || !Options.Instance.Analytics || obj.Instance.State == obj.PreviousState || !TryGetStatus(obj.Instance, m_activeQuests, out var status, out var score, out var deaths) || obj.Instance.Quest.IsEvent)
		{
			return;
		}

		using (var dim = GameAnalytics.TmpCustomFields.Temporary())
		{
			GameAnalytics.TmpCustomFields.Add("Deaths", deaths);
			Debug.Log($"Sending GA event: {status} - Quests/{obj.Instance.Quest.name}, score: {score}");
			GameAnalytics.NewProgressionEvent(status, "QuestChanged", obj.Instance.Quest.name, score, GameAnalytics.TmpCustomFields, false);

			// The same event is queued for GameAnalyticsSender, with the status name as severity
			// and the elapsed seconds as value.
			var data = new GameAnalyticsEventData();
			data.custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields);
			data.event_id = "QuestChanged";
			data.severity = status.ToString();
			data.message = obj.Instance.Quest.name;
			data.value = score;
			GameAnalyticsSender.AddData(ref data);
		}
	}

	/// <summary>
	/// Score is whole seconds since StartTime: started at 100.0 and ending at 165.7 gives 65; a
	/// skipped completion or a zero StartTime gives 0. Other states change nothing and return
	/// false.
	/// </summary>
	private static bool TryGetStatus(QuestRuntime runtime, Dictionary<GameObject, int> activeQuests, out GAProgressionStatus status, out int score, out int deaths)
	{
		if (runtime.State == QuestState.Active)
		{
			deaths = 0;
			status = GAProgressionStatus.Start;
			score = 0;
			// Re-entering Active resets any existing count to zero.
			activeQuests[runtime.Quest.gameObject] = 0;
			return true;
		}

		if (runtime.State == QuestState.Completed)
		{
			status = GAProgressionStatus.Complete;
			// Remove yields 0 deaths for an untracked quest, such as one that turned Active while
			// analytics was off, since the guard skips TryGetStatus then.
			activeQuests.Remove(runtime.Quest.gameObject, out deaths);
			score = runtime.IsSkipped || runtime.StartTime.Value == 0 ? 0 : (int)(Time.time - runtime.StartTime.Value);
			return true;
		}

		if (runtime.State == QuestState.Aborted || runtime.State == QuestState.Failed)
		{
			status = GAProgressionStatus.Fail;
			activeQuests.Remove(runtime.Quest.gameObject, out deaths);
			score = runtime.StartTime.Value == 0 ? 0 : (int)(Time.time - runtime.StartTime.Value);
			return true;
		}

		deaths = 0;
		status = default;
		score = 0;

		return false;
	}

	private void SendActiveQuests(string eventName)
	{
		using (var dim = GameAnalytics.TmpCustomFields.Temporary())
		{
			var activeQuests = m_activeQuests
				.Where(s => s.Key != null)
				.Select(s => s.Key.name)
				.JoinStringOrDefault(", ", "none");
			GameAnalytics.TmpCustomFields.Add("Quests", activeQuests);
			var data = new GameAnalyticsEventData();
			data.custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields);
			data.event_id = eventName;
			GameAnalyticsSender.AddData(ref data);
		}
	}
	
	private void OnDeath(PlayerFullDeathEvent eventArgs)
	{
		// Iterates over a copy of the keys, since writing through the indexer while enumerating
		// the dictionary itself can invalidate the enumerator.
		foreach (var runtime in new List<GameObject>(m_activeQuests.Keys))
		{
			m_activeQuests[runtime]++;
		}
	}

	void IPersistentBehaviourBase<DataQuestAnalytics>.Save(DataQuestAnalytics data)
	{
		foreach (var pair in m_activeQuests)
		{
			var active = new DataQuestAnalytics.QuestInfo();
			active.Quest = pair.Key.SaveReference();
			active.Deaths = pair.Value;
			data.Quests.Add(active);
		}
	}

	/// <summary>
	/// Merges into the current map; quests whose saved reference no longer resolves are dropped.
	/// </summary>
	void IPersistentBehaviour<DataQuestAnalytics>.Load(DataQuestAnalytics data)
	{
		foreach (var info in data.Quests)
		{
			if (info.Quest.TryLoadReference(out var quest))
			{
				m_activeQuests[quest] = info.Deaths;
			}
		}
	}

	public void OnAdded(QuestManager instance)
	{
		m_sendEndEvent = true;
	}

	public void OnRemoved(QuestManager instance)
	{
		if (m_sendEndEvent && SceneManager.GetActiveScene().path == GameConstants.IslandScenePath && GameAnalytics.IsActive && Options.Instance.Analytics)
		{
			m_sendEndEvent = false;
			SendActiveQuests("QuestsOnGameEnd");
		}
	}
}
