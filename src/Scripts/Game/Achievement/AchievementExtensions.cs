/*
 * Routes achievement updates across the network. On a server each target is updated in place when
 * it is the local player and otherwise sent as message type 85, which OnAchievement on the client
 * reads and applies after looking the id up. A maxProgress of 0 means "set completed" both locally
 * and on the wire. Init registers the client handler at runtime startup.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class AchievementExtensions
{
	const short AchievementMessageType = 85;

	[RuntimeInitializeOnLoadMethod]
	static void Init()
	{
		ClientMessageHandlers.Add(AchievementMessageType, OnAchievement);
	}

	public static void SetCompletedForAll(this Achievement achievement)
	{
		// Passing 0 as maxProgress makes TriggerLocally complete the achievement instead of
		// reporting progress.
		IndicateProgressForAll(achievement, 0, 0);
	}

	public static void IndicateProgressForAll(this Achievement achievement, int currentProgress, int maxProgress)
	{
		// Without an active server only this machine is updated.
		if (NetworkServer.active)
		{
			foreach (var client in NetworkServer.connections)
			{
				// Null connections are skipped; the local connection is applied in place rather
				// than sent to itself.
				if (client != null && client.isLocal)
				{
					TriggerLocally(achievement, currentProgress, maxProgress);
				}
				else if (client != null)
				{
					SendAchievement(achievement.SteamId, currentProgress, maxProgress, client);
				}
			}
		}
		else
		{
			TriggerLocally(achievement, currentProgress, maxProgress);
		}
	}

	public static void SetCompleted(this Achievement achievement, NetworkIdentity client)
	{
		IndicateProgress(achievement, 0, 0, client);
	}

	public static void IndicateProgress(this Achievement achievement, int currentProgress, int maxProgress, NetworkIdentity client)
	{
		if (client != null)
		{
			// Checked first so the host's own player is updated in place instead of being sent a
			// message.
			if (client == Player.LocalIdentity)
			{
				TriggerLocally(achievement, currentProgress, maxProgress);
			}
			else if (NetworkServer.active && client.connectionToClient != null)
			{
				SendAchievement(achievement.SteamId, currentProgress, maxProgress, client.connectionToClient);
			}
			else
			{
				// A client that is neither local nor reachable through an active server is logged
				// as an error and gets nothing.
				Debug.LogError($"Cannot set achievement '{achievement.SteamId}' to client '{client.gameObject.name}', it's not local or remote player", client);
			}
		}
	}
	
	public static void SetCompleted(this Achievement achievement, TrainCrew crew)
	{
		IndicateProgress(achievement, 0, 0, crew);
	}

	public static void IndicateProgress(this Achievement achievement, int currentProgress, int maxProgress, TrainCrew crew)
	{
		if (crew != null)
		{
			foreach (var member in crew.Crew)
			{
				// Crew members that cannot be resolved or are null are skipped without an error,
				// unlike the single-client overload.
				if(member.TryGetValue(out var crewMember) && crewMember != null)
				{
					if (crewMember.netIdentity == Player.LocalIdentity)
					{
						TriggerLocally(achievement, currentProgress, maxProgress);
					}
					else if (NetworkServer.active && crewMember.connectionToClient != null)
					{
						SendAchievement(achievement.SteamId, currentProgress, maxProgress, crewMember.connectionToClient);
					}
				}
			}
		}
	}

	static void TriggerLocally(Achievement achievement, int currentProgress,int maxProgress)
	{
		// Zero maxProgress is the completion signal from the SetCompleted helpers.
		if (maxProgress == 0)
		{
			achievement.SetCompleted();
		}
		else
		{
			achievement.IndicateProgress(currentProgress, maxProgress);
		}
	}

	static void SendAchievement(string achievementId, int currentProgress, int maxProgress, NetworkConnection client)
	{
		var data = default(NetworkWriter.Data);
		// Builds the message in a 32-byte stack buffer; Dispose in finally runs even when sending
		// throws.
		var writer = new NetworkWriter(stackalloc byte[32], ref data);
		try
		{
			// Field order must match OnAchievement: id string, then current and max progress as
			// packed unsigned ints.
			writer.StartMessage(AchievementMessageType);
			writer.WriteString(achievementId);
			writer.WritePackedUInt32((uint) currentProgress);
			writer.WritePackedUInt32((uint) maxProgress);
			writer.FinishMessage();
			client.SendBytes(writer.WrittenData, 0);
		}
		finally
		{
			writer.Dispose();
		}
	}

	static void OnAchievement(NetworkMessage netMsg)
	{
		string achievementId = netMsg.reader.ReadString();
		int currentProgress = (int) netMsg.reader.ReadPackedUInt32();
		int maxProgress = (int) netMsg.reader.ReadPackedUInt32();
		
		// Ids that are not registered in Achievements are ignored.
		if (Achievements.Lookup.TryGetValue(achievementId, out var achievement))
		{
			TriggerLocally(achievement, currentProgress, maxProgress);
		}
	}
}
