/*
 * Per-player network component that keeps one QuestManagerState for each known QuestManager, sends
 * quest start and abort requests to the server as commands, and streams changed quest state from
 * the server to the owning remote client. States are added when the tracking handler reports a
 * manager or when an update names an unknown one, and are removed with Unsubscribe when the
 * tracking handler reports removal. Each update message holds this component's reference, then
 * pairs of manager reference and state data, ended by a null manager reference that the receiving
 * loop stops on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public class PlayerQuestManager : NetworkBehaviour, ITrackingHandlerCallback<QuestManager>
{
	/// <summary>
	/// Used both for the client handler registered in Init and for the message that Update starts.
	/// </summary>
	private const short NetMsgQuestsUpdate = 84;

	[SerializeField] [NotNull] private QuestPlayerContextData[] m_contextData = EmptyArray<QuestPlayerContextData>.Value;

	// Private ....................................................................................
	private List<QuestManagerState> m_states = new List<QuestManagerState>();

	private static PlayerQuestManager m_local;
	/// <summary>
	/// Set only when a message is actually sent, so once 0.1 seconds have passed Update keeps
	/// trying on every frame.
	/// </summary>
	private float m_lastSend;

	// Properties .................................................................................

	public static PlayerQuestManager Local
	{
		get
		{
			// Returns null when TryCacheComponentSafe reports failure, otherwise the cached
			// component.
			if (!Player.Local.TryCacheComponentSafe(ref m_local)) return null;
			return m_local;
		}
	}

	public ArrayReader<QuestPlayerContextData> ContextData => m_contextData;
	public ListReader<QuestManagerState> States => m_states;
	public bool HasActiveQuest
	{
		get
		{
			foreach (var state in m_states)
			{
				if (state.Manager.HasActiveQuest)
					return true;
			}

			return false;
		}
	}
	public bool HasAvailableQuest
	{
		get
		{
			foreach (var state in m_states)
			{
				if (state.Manager.HasAvailableQuest)
					return true;
			}

			return false;
		}
	}

	// Construction ...............................................................................

	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		ClientMessageHandlers.Add(NetMsgQuestsUpdate, OnQuestsUpdate);
	}

	// MonoBehaviour ..............................................................................

	private void OnEnable()
	{
		TrackingHandler<QuestManager>.Subscribe(this);
	}

	private void OnDisable()
	{
		TrackingHandler<QuestManager>.Unsubscribe(this);
	}

	public override void OnStartServer()
	{
		// Clears each state's client data when this object starts on the server.
		foreach (var state in m_states)
			state.ResetClientData();
	}

	private void Update()
	{
		// Sends only on the server, at most every 0.1 seconds, and only to a connected client that
		// is not local.
		if (NetworkServer.active && 
			Time.time - m_lastSend > 0.1f &&
			netIdentity.connectionToClient != null &&
			!netIdentity.connectionToClient.isLocal)
		{
			bool hasQuestData = false;

			// Serialize quest updates
			var writerData = default(NetworkWriter.Data);
			using (var writer = new NetworkWriter(stackalloc byte[128], ref writerData))
			{
				writer.StartMessage(NetMsgQuestsUpdate);
				writer.SerializeComponentRef(this);
				foreach (var state in m_states)
				{
					// The manager reference is written before it is known whether its state has
					// changes; when Serialize returns false the position is rewound, so no empty
					// entry is sent.
					int currentWriterPos = writer.Position;
					writer.SerializeComponentRef(state.Manager);
					if (state.Serialize(writer))
						hasQuestData = true;
					else
						writer.Position = currentWriterPos;
				}

				// Nothing is sent when no state wrote data.
				if (hasQuestData)
				{
					// Terminate quest data
					writer.SerializeComponentRef((QuestManager)null);
					writer.FinishMessage();
					netIdentity.connectionToClient.SendBytes(writer.WrittenData, 0);
					m_lastSend = Time.time;
				}
			}
		}
	}

	private static void OnQuestsUpdate(NetworkMessage netMsg)
	{
		// A null player reference drops the whole message.
		var player = netMsg.reader.DeserializeComponentRef<PlayerQuestManager>();
		if (player == null)
			return;

		// Reads manager and state pairs until the null manager reference that Update writes last;
		// unknown managers get a new state through GetOrCreateState.
		while (true)
		{
			// Deserialize manager
			// Break if null indicating end of data
			var manager = netMsg.reader.DeserializeComponentRef<QuestManager>();
			if (manager == null)
				break;

			// Deserialize quests for the specified manager
			player.GetOrCreateState(manager).Deserialize(netMsg.reader);
		}
	}

	// Methods ....................................................................................

	public void StartQuest(QuestRuntime quest)
	{
		// Sends the manager's identity and the quest's index, which the server resolves in
		// OnCmdStartQuest.
		m_cmdStartQuest.CallCommand(this, quest.Manager.netIdentity, quest.QuestIndex);
	}

	public void AbortQuest(QuestRuntime quest)
	{
		m_cmdAbortQuest.CallCommand(this, quest.Manager.netIdentity, quest.QuestIndex);
	}

	public void BeginContext(QuestManagerState state)
	{
		foreach (var ctxData in m_contextData)
			ctxData.BeginContext(state);
	}

	public void EndContext(QuestManagerState state)
	{
		foreach (var ctxData in m_contextData)
			ctxData.EndContext(state);
	}

	// Private ....................................................................................

	private void OnCmdStartQuest(NetworkIdentity managerIdentity, int index)
	{
		// Requests whose identity has no QuestManager or whose index is out of range are ignored.
		if (managerIdentity.TryGetComponentSafe(out QuestManager manager) && index >= 0 && index < manager.Quests.Count)
			manager.StartQuest(manager.Quests[index]);
	}

	private void OnCmdAbortQuest(NetworkIdentity managerIdentity, int index)
	{
		if (managerIdentity.TryGetComponentSafe(out QuestManager manager) && index >= 0 && index < manager.Quests.Count)
			manager.AbortQuest(manager.Quests[index]);
	}

	private QuestManagerState GetOrCreateState(QuestManager manager)
	{
		if (!TryGetState(manager, out var state))
		{
			// The state comes from the manager's Subscribe and is released through Unsubscribe in
			// OnRemoved.
			state = manager.Subscribe(this);
			m_states.Add(state);
		}

		return state;
	}

	private bool TryGetState(QuestManager manager, out QuestManagerState state)
	{
		foreach (var crntState in m_states)
		{
			if (crntState.Manager == manager)
			{
				state = crntState;
				return true;
			}
		}

		state = null;
		return false;
	}

	// ITrackingHandler<QuestManager>

	void ITrackingHandlerCallback<QuestManager>.OnAdded(QuestManager instance)
	{
		GetOrCreateState(instance);
	}

	void ITrackingHandlerCallback<QuestManager>.OnRemoved(QuestManager instance)
	{
		if (TryGetState(instance, out var state))
		{
			m_states.Remove(state);
			instance.Unsubscribe(state);
		}
	}

	/// <summary>
	/// Static command descriptors route to the instance handlers; Item1 is the manager identity and
	/// Item2 the quest index.
	/// </summary>
	private static readonly CommandCall<PlayerQuestManager, NetworkIdentity, int> m_cmdStartQuest = new CommandCall<PlayerQuestManager, NetworkIdentity, int>((comp, data) => comp.OnCmdStartQuest(data.Item1, data.Item2));
	private static readonly CommandCall<PlayerQuestManager, NetworkIdentity, int> m_cmdAbortQuest = new CommandCall<PlayerQuestManager, NetworkIdentity, int>((comp, data) => comp.OnCmdAbortQuest(data.Item1, data.Item2));

	/// <summary>
	/// Editor display listing every quest across all states, keyed by quest object with its runtime
	/// text.
	/// </summary>
	[Display("Quests", 82)]
	private object Editor_Quests => m_states.SelectMany(s => s.Manager.Quests).Select(s => new KeyValuePair<Object, string>(s.Quest, s.ToString())).ToDictionaryEnumerable();
}
