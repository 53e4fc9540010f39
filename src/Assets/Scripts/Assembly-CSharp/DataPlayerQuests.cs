/*
 * Data component listing each quest reference with its state, flags, stage and start time.
 */
using System;
using System.Collections.Generic;

public class DataPlayerQuests : DataComponent
{
	[Serializable]
	public struct QuestInfo
	{
		public ObjectReference Quest;

		public QuestState State;

		public QuestStateFlags Flags;

		public int Stage;

		public GameTime StartTime;
	}

	public List<QuestInfo> Quests = new List<QuestInfo>();
}
