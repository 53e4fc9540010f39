/*
 * Holds a serializable list that pairs a quest reference with a death count.
 */
using System;
using System.Collections.Generic;

public class DataQuestAnalytics : DataComponent
{
	[Serializable] public struct QuestInfo { public ObjectReference Quest; public int Deaths; }
	public List<QuestInfo> Quests = new List<QuestInfo>();
}
