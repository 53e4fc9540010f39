/*
 * Keeps one player's list of up to MaxActions task actions, rebuilt in place on every
 * UpdateProgress. Quest behaviours reach the list through the static context that a ContextToken
 * sets. Each added entry is compared with what the same slot held last time, and the result raises
 * the version counters and per-slot dirty bits. Serialize sends the count and the entries with
 * those dirty flags, then clears the dirty state. Deserialize rebuilds the list on the receiving
 * side and raises versions there.
 */
using System;
using JetBrains.Annotations;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Networking;
using Random =
	Unity.Mathematics.Random;

public class QuestActions {

	#region Data

	public const int MaxActions = 16;

	private static QuestContext m_context;
	/// <summary>
	/// Starts at a quarter of MaxActions and grows through EnsureCapacity in AddInternal.
	/// </summary>
	private TaskActionData[] m_data = new TaskActionData[MaxActions/4];

	private int m_count;
	private int m_taskVersion;
	private int m_version;
	/// <summary>
	/// Holds the version at the last Serialize, so IsDirty is true while changes are still unsent.
	/// </summary>
	private int m_sentVersion;

	/// <summary>
	/// One bit per slot, and 16 bits match MaxActions.
	/// </summary>
	private BitField16 m_dirtyTasks;	// Task description or players changed
	private BitField16 m_dirtyMarkers;	// Task description, players or marker position changed

	#endregion

	#region Properties

	public static QuestContext Context => m_context;

	/// <summary>
	/// Incremented whenever any of the task descriptions have changed
	/// </summary>
	public int TaskVersion => m_taskVersion;

	public int Version => m_version;

	public bool IsDirty => m_sentVersion != m_version;
	
	public ArraySlice<TaskActionData> Data => new ArraySlice<TaskActionData>(m_data, 0, m_count);

	#endregion

	#region Methods

	public ContextToken UseContext(PlayerQuestManager player, QuestRuntime runtime) {
		return new ContextToken(new QuestContext(player, runtime, this));
	}

	/// <summary>
	/// Setting the count to zero makes the runtime's Add calls overwrite slots from the start, each
	/// compared with its old value. The finally block runs even if the runtime throws. If 5 entries
	/// existed and 3 are re-added, slots 3 and 4 are cleared and both versions rise by one.
	/// </summary>
	public void UpdateProgress(PlayerQuestManager player, QuestRuntime runtime) {
		using var _ = UseContext(player, runtime);

		int count = m_count;
		m_count = 0;
		try {
			runtime.UpdateProgress();
		}
		finally {
			if(count > m_count) {
				m_taskVersion++;
				m_version++;
				
				Array.Clear(m_data, m_count, count - m_count);
			}
		}
	}

	public void Add(TaskActionData data, bool includeCompleted) {
		// Extra entries past MaxActions are dropped, and so are duplicates found by a linear scan.
		if(m_count >= MaxActions || !includeCompleted && data.Progress.IsCompleted)
			return;

		for(int i = 0; i < m_count; ++i) {
			if(TaskActionData.IsDuplicate(m_data[i], data))
				return;
		}
		
		AddInternal(data);
	}

	private void AddInternal(in TaskActionData data) {
		ArrayHelper.EnsureCapacity(ref m_data, m_count + 1);
		
		ref TaskActionData prev = ref m_data[m_count];
		// Order matters here. A change of description or players marks both the task and its
		// marker dirty. Otherwise a marker that moved more than .001 marks only the marker. A
		// change in progress alone raises the version without setting dirty bits.
		bool dirtyDesc = !TaskActionData.DescriptionEquals(prev, data);
		bool dirtyPlayers = prev.Players != data.Players;

		if(dirtyDesc || dirtyPlayers) {
			if(dirtyDesc) ++m_taskVersion;
			
			++m_version;
			m_dirtyTasks.SetBit(m_count);
			m_dirtyMarkers.SetBit(m_count);
		} else if(!TaskMarkerData.NearEqual(prev.Marker, data.Marker, .001f)) {
			++m_version;
			m_dirtyMarkers.SetBit(m_count);
		} else if(prev.Progress != data.Progress) {
			++m_version;
		}
		
		prev = data;
		++m_count;
	}

	public void RecalculateMarkers(GameObject player) {
		for(int i = 0; i < m_count; ++i) {
			m_data[i].RecalculateMarkerPosition(player);	
		}
	}

	public void Serialize(NetworkWriter writer) {
		// A byte is enough because Add never stores more than 16 entries.
		writer.WriteByte((byte)m_count);
		for(int i = 0; i < m_count; ++i) {
			m_data[i].Serialize(writer, m_dirtyTasks.GetBit(i), m_dirtyMarkers.GetBit(i));
		}

		m_sentVersion = m_version;
		m_dirtyMarkers = default;
		m_dirtyTasks = default;
	}

	public void Deserialize(NetworkReader reader) {
		int count = reader.ReadByte();

		if(count != m_count) {
			if(count < m_count)
				Array.Clear(m_data, count, m_count - count);
			else {
				ArrayHelper.EnsureCapacity(ref m_data, count);
			}
			
			++m_taskVersion;
			++m_version;
			m_count = count;
		}

		for(int i = 0; i < m_count; ++i) {
			// Every entry raises the version, but only a task change raises TaskVersion.
			m_data[i].Deserialize(reader, out bool taskChanged, out bool markerChanged);
			++m_version;

			if(taskChanged) ++m_taskVersion;
		}
	}

	#endregion

	#region Types

	/// <summary>
	/// Saves the previous context and restores it on Dispose, so nested uses unwind correctly.
	/// </summary>
	public struct ContextToken : IDisposable {
		private QuestContext m_previousContext;

		public ContextToken(QuestContext context) {
			m_previousContext = m_context;
			m_context = context;
		}

		public void Dispose() {
			m_context = m_previousContext;
		}
	}

	#endregion
}
