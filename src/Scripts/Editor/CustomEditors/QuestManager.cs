/*
 * Keeps one QuestRuntime for each serialized Quest and drives their progress on the server every
 * frame for each subscribed player state. Active runtimes update every frame. Inactive ones update
 * all at once or spread over frames. A runtime that changes is marked dirty. Network serialization
 * sends only the dirty runtimes, each keyed by its array index. Clients apply them and rebuild
 * their active set. The runtime array is built in Awake and must exist before serialization,
 * lookup or updates. Save and Load persist every runtime that is not in its default state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

[DefaultExecutionOrder(-1)]
// Manages lifetime of quests in a scene.
// Also assigns quests with unique indices per scene, which are used for synchronization.
public class QuestManager : NetworkBehaviour, IPersistentBehaviour<DataPlayerQuests>
{
	[SerializeField, NotNull]
	private Quest[] m_quests = EmptyArray<Quest>.Value;

	[DisplayPlay("Active Quests", 64)]
	private object Editor_ActiveQuests => m_activeQuests.Select(s => new KeyValuePair<UnityEngine.Object, string>(s.Quest, s.ToString())).ToDictionaryEnumerable();

	[DisplayPlay("Quests", 70)]
	private object Editor_Quests => m_runtimes.Select(s => new KeyValuePair<UnityEngine.Object, string>(s.Quest, s.ToString())).ToDictionaryEnumerable();

	public static OrderedHashSet<QuestManager>.Reader Instances => TrackingHandler<QuestManager>.Instances;
	public ArrayReader<QuestRuntime> Quests => m_runtimes;
	public HashSetReader<QuestRuntime> ActiveQuests => m_activeQuests;
	public ListReader<QuestManagerState> States => m_states;

	/// <summary>
	/// Event quests are ignored, so this is true only when a non-event quest is active.
	/// </summary>
	public bool HasActiveQuest
	{
		get
		{
			foreach (var quest in m_activeQuests)
			{
				if (!quest.Quest.IsEvent)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool HasAvailableQuest
	{
		get
		{
			foreach (var quest in m_runtimes)
			{
				if (!quest.Quest.IsEvent && quest.IsAvailable)
				{
					return true;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Index i matches m_quests[i] and is the QuestIndex sent over the network. Both ends need the
	/// same quest order, or a delta is applied to the wrong runtime.
	/// </summary>
	private QuestRuntime[] m_runtimes;
	private List<QuestManagerState> m_states = new List<QuestManagerState>();
	private HashSet<QuestRuntime> m_activeQuests = new HashSet<QuestRuntime>();
	/// <summary>
	/// Runtimes changed since the last delta write. The set is cleared after they are sent, so each
	/// change goes out once.
	/// </summary>
	private HashSet<QuestRuntime> m_dirtyQuests = new HashSet<QuestRuntime>();
	private DelayedLog m_log = new DelayedLog(2048);

	/// <summary>
	/// Each value doubles as a frame interval. Spread visits each inactive runtime once every 30
	/// frames. Immediate uses an interval of 1, which reaches every runtime. NoUpdate skips
	/// inactive runtimes.
	/// </summary>
	private enum InactiveUpdateMode : byte
	{
		NoUpdate = 0,
		Immediate = 1,
		Spread = 30,
	}

	private void Awake()
	{
		m_runtimes = new QuestRuntime[m_quests.Length];
		for (int i = 0; i < m_quests.Length; i++)
		{
			m_runtimes[i] = new QuestRuntime(m_quests[i], this, i);
		}
	}

	private void OnEnable()
	{
		TrackingHandler<QuestManager>.AddInstance(this);
	}

	private void OnDisable()
	{
		TrackingHandler<QuestManager>.RemoveInstance(this);
		m_log.Flush(this);
	}

	private void Update()
	{
		UpdateInternal(InactiveUpdateMode.Spread);
	}

	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		// The initial state writes every runtime in array order with no count or index, so the
		// reader must hold the same number of runtimes in the same order.
		if (initialState)
		{
			foreach (var quest in m_runtimes)
			{
				quest.Serialize(writer);
			}
		}
		else
		{
			// A delta is a count followed by index and data pairs. For example, dirty quests 3 and
			// 7 are written as 2, 3, data, 7, data.
			writer.WritePackedUInt32((uint)m_dirtyQuests.Count);
			foreach (var quest in m_dirtyQuests)
			{
				writer.WritePackedUInt32((uint)quest.QuestIndex);
				quest.Serialize(writer);
			}
			m_dirtyQuests.Clear();
		}
		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		if (initialState)
		{
			foreach (var quest in m_runtimes)
			{
				quest.Deserialize(reader, false);
				UpdateActive(quest);
			}
		}
		else
		{
			var questCount = (int)reader.ReadPackedUInt32();
			for (int i = 0; i < questCount; i++)
			{
				var questIndex = (int)reader.ReadPackedUInt32();
				var quest = m_runtimes[questIndex];
				quest.Deserialize(reader, true);
				UpdateActive(quest);
			}
		}
	}

	private void UpdateInternal(InactiveUpdateMode inactiveUpdateMode)
	{
		// Only the server evaluates progress; clients just flush the log.
		if (NetworkServer.active)
		{
			QuestDebugger.FrameStart();
			foreach (var state in m_states)
			{
				using (QuestDebuggerEvent.Begin(state.Player))
				{
					UpdateQuests(state, inactiveUpdateMode);
				}
			}
		}
		FlushLog();
	}

	public void ForceUpdateQuests()
	{
		UpdateInternal(InactiveUpdateMode.Immediate);
	}

	public void StartQuest(QuestRuntime quest)
	{
		if (!IsServer("StartQuest", "C:\\TeamCity\\buildAgent\\work\\Dorvoria\\master\\Assets\\Scripts\\Game\\Quests\\QuestManager.cs", 197))
		{
			return;
		}

		if (quest.Start())
		{
			MarkDirty(quest);
		}
	}

	public void AbortQuest(QuestRuntime quest)
	{
		if (!IsServer("AbortQuest", "C:\\TeamCity\\buildAgent\\work\\Dorvoria\\master\\Assets\\Scripts\\Game\\Quests\\QuestManager.cs", 206))
		{
			return;
		}

		if (quest.Abort())
		{
			MarkDirty(quest);
		}
	}

	private void MarkDirty(QuestRuntime quest)
	{
		m_dirtyQuests.Add(quest);
		// Setting all bits forces the delta branch of OnSerialize to run.
		SetDirtyBit(uint.MaxValue);
	}

	public bool IsActive(Quest quest)
	{
		return TryGetInstance(quest, out var runtime) && runtime.IsActive;
	}

	public void UpdateActive(QuestRuntime quest)
	{
		m_activeQuests.Set(quest, quest.IsActive);
	}

	public void AddNewQuest(Quest quest)
	{
		// A runtime is appended only if Awake has already run; otherwise Awake creates it. Its
		// index is the last position, matching m_quests.
		m_quests = m_quests.Append(quest);
		if (m_runtimes != null)
		{
			var index = m_quests.Length - 1;
			m_runtimes = m_runtimes.Append(new QuestRuntime(quest, this, index));
		}
		foreach (var state in m_states)
		{
			state.OnQuestsAdded();
		}
	}

	public QuestManagerState Subscribe(PlayerQuestManager player)
	{
		var state = new QuestManagerState(this, player);
		m_states.Add(state);
		return state;
	}

	public void Unsubscribe(QuestManagerState state)
	{
		m_states.Remove(state);
	}

	public bool TryGetInstance(Quest quest, out QuestRuntime runtime)
	{
		foreach (var questRuntime in m_runtimes)
		{
			if (questRuntime.Quest == quest)
			{
				runtime = questRuntime;
				return true;
			}
		}

		runtime = null;
		return false;
	}

	private void UpdateQuests(QuestManagerState state, InactiveUpdateMode inactiveUpdateMode)
	{
		// EndContext sits in finally, so the player context is closed even if something throws
		// outside the per-quest catch.
		state.Player.BeginContext(state);
		try
		{
			var inactiveInterval = (int)inactiveUpdateMode;
			var inactiveUpdate = inactiveUpdateMode != InactiveUpdateMode.NoUpdate;
			// Example: with Spread on frame 65 the offset is 5, so runtimes 5, 35 and so on are
			// updated along with every active one. With NoUpdate the offset is 0 and the && below
			// short-circuits, so no modulo by zero is ever evaluated.
			var inactiveIntervalOffset = inactiveUpdate ? Time.frameCount % inactiveInterval : 0;
			for (int i = 0; i < m_runtimes.Length; i++)
			{
				var runtime = m_runtimes[i];
				using (QuestDebuggerEvent.Begin(runtime))
				{
					// A failing quest is logged against its Quest object, and the loop goes on
					// with the rest.
					try
					{
						if (runtime.IsActive || (inactiveUpdate && inactiveIntervalOffset == i % inactiveInterval))
						{
							UpdateQuestRuntime(state, runtime);
						}
					}
					catch (Exception ex)
					{
						Debug.LogException(ex, runtime.Quest);
					}
				}
			}
		}
		finally
		{
			state.Player.EndContext(state);
		}
	}

	private void UpdateQuestRuntime(QuestManagerState state, QuestRuntime runtime)
	{
		// These values are taken before UpdateProgress so that activity and version changes can be
		// detected afterwards.
		var wasActive = runtime.IsActive;
		var originVersion = runtime.Version;
		var actions = state.GetActions(runtime);
		actions.UpdateProgress(state.Player, runtime);
		if (wasActive != runtime.IsActive)
		{
			UpdateActive(runtime);
		}
		if (originVersion != runtime.Version)
		{
			MarkDirty(runtime);
		}
	}

	public void LogInfo(string message, Quest quest)
	{
		// A destroyed Unity object converts to false here, so its name is logged as "null".
		var name = quest ? quest.name : null;
		name = name ?? "null";
		m_log.Builder.Append(name).Append(", ").Append(message).AppendLine();
		FlushLog();
	}

	private void FlushLog()
	{
		m_log.Flush(this, TimeOffset.FromSeconds(2), 4096);
	}

	[Button(ButtonFlags.EnabledOnPlay)]
	private void LoadFromScene()
	{
		m_quests = SceneRootIterator.ActiveScene.SelectMany(s => s.GetComponentsInChildren<Quest>(false)).ToArray();
		this.SetDirty();
	}

	void IPersistentBehaviourBase<DataPlayerQuests>.Save(DataPlayerQuests data)
	{
		// Active runtimes are brought up to date before their state is captured.
		UpdateInternal(InactiveUpdateMode.NoUpdate);
		foreach (var quest in m_runtimes)
		{
			// Default runtimes are not written; on Load they keep the state they were built with.
			if (!quest.IsDefault)
			{
				data.Quests.Add(quest.Save());
			}
		}
	}

	void IPersistentBehaviour<DataPlayerQuests>.Load(DataPlayerQuests data)
	{
		StringBuilder logBuilder = new StringBuilder(1024);
		foreach (var entry in data.Quests)
		{
			// Entries whose reference does not resolve, or whose quest this manager does not hold,
			// are skipped without being logged.
			var quest = entry.Quest.LoadReference<Quest>();
			if (quest != null && TryGetInstance(quest, out var runtime))
			{
				logBuilder.Append(quest.name).Append(", loaded as: ").Append(entry.State.ToString()).Append(", ").Append(entry.Flags.ToString()).AppendLine();
				runtime.Load(entry);
			}
		}
		Debug.Log(logBuilder.ToString(), this);
	}
}
