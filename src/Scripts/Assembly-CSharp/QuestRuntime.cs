/*
 * Per-quest runtime record owned by a quest manager, holding the quest state, a small flag set, a
 * stage number and a version counter bumped on changes. UpdateProgress asks the quest for its next
 * state. For non-event quests, a move into Active only marks the quest available, and Start later
 * performs the transition. SetState notifies the manager and raises both a static QuestChanged
 * event and a per-quest event on the quest object. Serialize and Deserialize pack the state into
 * one byte plus an optional stage, and Save and Load copy it to persisted data.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

public class QuestRuntime
{
	public readonly Quest Quest;

	public readonly QuestManager Manager;

	public readonly int QuestIndex;

	private readonly EventInstance<QuestChangedEvent> m_event;

	private QuestStateFlags m_flags = QuestStateFlags.Hidden;

	private int m_stage;

	private QuestState m_state;

	private int m_version;

	private GameTime m_startTime;

	private int m_lastUpdateFrame;

	public int Version => m_version;

	/// <summary>
	/// True only for the constructed defaults; the start time and last update frame are not
	/// considered.
	/// </summary>
	public bool IsDefault => m_state == QuestState.NotStarted && m_flags == QuestStateFlags.Hidden && m_stage == 0;

	public QuestState State => m_state;

	public QuestStateFlags Flags => m_flags;

	public int Stage
	{
		get
		{
			return m_stage;
		}
		set
		{
			// Only a real change bumps the version, so assigning the same stage leaves observers
			// untouched.
			if (m_stage != value)
			{
				m_stage = value;
				m_version++;
			}
		}
	}

	public GameTime StartTime => m_startTime;

	public int LastUpdateFrame => m_lastUpdateFrame;

	/// <summary>Player whose quests are being updated (the current quest context).</summary>
	public GameObject Player => QuestActions.Context.Player.gameObject;

	public bool IsVisible
	{
		get
		{
			return (m_flags & QuestStateFlags.Hidden) == 0;
		}
		set
		{
			m_flags = m_flags.SetFlags(QuestStateFlags.Hidden, !value);
		}
	}

	public bool IsAvailable
	{
		get
		{
			return (m_flags & QuestStateFlags.Available) != 0;
		}
		private set
		{
			m_flags = m_flags.SetFlags(QuestStateFlags.Available, value);
		}
	}

	public bool IsSkipped => (m_flags & QuestStateFlags.Skipped) != 0;

	public bool WasFinished => (m_flags & QuestStateFlags.Finished) != 0;

	public bool IsActive => m_state == QuestState.Active;

	public bool IsCompleted => m_state == QuestState.Completed;

	public static event Action<QuestChangedEvent> QuestChanged;

	public QuestRuntime(Quest quest, QuestManager manager, int questIndex)
	{
		Quest = quest;
		Manager = manager;
		QuestIndex = questIndex;
		m_event = quest.gameObject.GetEvent<QuestChangedEvent>();
	}

	public void UpdateProgress()
	{
		UpdateQuestState(Quest.UpdateProgress(IsActive));
		if (IsActive)
		{
			m_lastUpdateFrame = Time.frameCount;
		}
	}

	private void UpdateQuestState(QuestState newState)
	{
		if (!Quest.IsEvent)
		{
			QuestStateFlags flags = m_flags;
			// True only when the quest is not yet active and progress reports Active. For example,
			// NotStarted to Active gives true, and Active to Active gives false. Available mirrors
			// this value, so it is cleared again once progress stops reporting Active.
			bool becomesActive = m_state != QuestState.Active && newState == QuestState.Active;
			if (IsAvailable != becomesActive)
			{
				IsAvailable = becomesActive;
				m_version++;
				Manager.LogInfo(becomesActive ? "Available changed to True" : "Available changed to False", Quest);
				RaiseEvent(m_state, flags);
			}
			if (becomesActive)
			{
				// The state stays as it is until Start consumes the Available flag.
				return;
			}
		}
		// Event quests skip the availability step and change state directly.
		SetState(newState);
	}

	private bool SetState(QuestState newState)
	{
		if (m_state != newState)
		{
			// The flags are captured before they change, so the raised event reports the prior
			// flags.
			QuestStateFlags flags = m_flags;
			if (newState == QuestState.Active)
			{
				m_startTime = GameTime.Now;
			}
			else if (newState == QuestState.Completed)
			{
				m_flags |= QuestStateFlags.Finished;
				// Skipped is set when completion comes from any state other than Active, as with
				// Skip on a quest that was never started.
				m_flags = m_flags.SetFlags(QuestStateFlags.Skipped, m_state != QuestState.Active);
			}
			QuestState questState = m_state;
			m_state = newState;
			m_version++;
			Manager.UpdateActive(this);
			Manager.LogInfo("State changed to " + m_state, Quest);
			RaiseEvent(questState, flags);
			return true;
		}
		return false;
	}

	private void RaiseEvent(QuestState previousState, QuestStateFlags previousFlags)
	{
		QuestChangedEvent args = new QuestChangedEvent
		{
			Instance = this,
			PreviousState = previousState,
			PreviousFlags = previousFlags
		};
		QuestRuntime.QuestChanged?.Invoke(args);
		m_event.Raise(ref args);
	}

	public bool Start()
	{
		if (!Quest.IsEvent && IsAvailable)
		{
			// Clearing it here means the next update, which sees the quest already Active, finds
			// no availability change to announce.
			IsAvailable = false;
			m_lastUpdateFrame = Time.frameCount;
			return SetState(QuestState.Active);
		}
		return false;
	}

	public bool Skip()
	{
		if (!Quest.IsEvent && !IsActive)
		{
			return SetState(QuestState.Completed);
		}
		return false;
	}

	public bool Abort()
	{
		if (!Quest.IsEvent && IsActive)
		{
			return SetState(QuestState.Aborted);
		}
		return false;
	}

	public override string ToString()
	{
		if (m_stage != 0)
		{
			return $"{m_stage}: {m_state}, {m_flags}";
		}
		return $"{m_state}, {m_flags}";
	}

    public void Serialize(NetworkWriter writer)
    {
        SmallBitFieldBuffer buffer = new SmallBitFieldBuffer();
        // The byte holds 3 bits of state, 4 bits of flags and 1 bit saying the stage is zero. A
        // non-zero stage follows as a 32-bit integer, so stage 0 costs one byte and stage 5 costs
        // five.
        buffer.Write((int)m_state, 3);
        buffer.Write((int)m_flags, 4);
        buffer.Write(m_stage == 0);
        writer.WriteByte((byte)buffer.BitField.Bits);
        if (m_stage != 0)
        {
            writer.WriteInt32(m_stage);
        }
    }

	public void Deserialize(NetworkReader reader, bool raiseEvents)
	{
		QuestState questState = m_state;
		QuestStateFlags questStateFlags = m_flags;
		SmallBitFieldBuffer smallBitFieldBuffer = new SmallBitFieldBuffer(reader.ReadByte());
		m_state = (QuestState)smallBitFieldBuffer.Read(3);
		// The lowest received flag bit is cleared, and the local Hidden flag is kept instead of
		// being taken from the stream.
		m_flags = (QuestStateFlags)((smallBitFieldBuffer.Read(4) & -2) | (int)(questStateFlags & QuestStateFlags.Hidden));
		m_stage = ((!smallBitFieldBuffer.Read()) ? reader.ReadInt32() : 0);
		// The start time is not sent, so the receiver stamps its own time when it sees a
		// transition into Active.
		if (m_state != questState && m_state == QuestState.Active)
		{
			m_startTime = GameTime.Now;
		}
		if (raiseEvents && (questState != m_state || questStateFlags != m_flags))
		{
			RaiseEvent(questState, questStateFlags);
		}
	}

	public DataPlayerQuests.QuestInfo Save()
	{
		return new DataPlayerQuests.QuestInfo
		{
			Quest = Quest.SaveReference(),
			State = m_state,
			Flags = m_flags,
			Stage = m_stage,
			StartTime = m_startTime
		};
	}

	public void Load(DataPlayerQuests.QuestInfo data)
	{
		m_state = data.State;
		m_flags = data.Flags;
		m_stage = data.Stage;
		m_startTime = data.StartTime;
		// Loading bypasses SetState, so no events are raised; only the manager is told to refresh
		// its active bookkeeping.
		m_lastUpdateFrame = Time.frameCount;
		Manager.UpdateActive(this);
	}
}
