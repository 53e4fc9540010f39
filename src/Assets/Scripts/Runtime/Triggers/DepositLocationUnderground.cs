/*
 * Underground deposit reached by trains. It is visible over the network only to connections whose
 * boarded drillship's train is on the same island level and within the sync distance. When a train
 * with cargo reaches it on the server, the whole yield is mined into that cargo, and the event
 * goes to each ready player the train crew allows.
 */
using UnityEngine;
using UnityEngine.Networking;

public class DepositLocationUnderground : DepositLocation, ITrainTarget
{
	public int IslandLevel => m_islandLevel;

	public Vector2 TravelPosition => transform.position.GetXZ();

	GameObject ITrainTarget.Owner => gameObject;

	string ITrainTarget.Name => Ore != null ? Ore.Name : "-";

	[SerializeField]
	private int m_islandLevel;

	protected override void Awake()
	{
		base.Awake();
		SyncDistance = GlobalConfig<GameplayConfig>.Value.UndergroundDepositSyncDistance;
	}

	public override bool OnCheckObserver(NetworkConnection conn, bool currentlyVisible)
	{
		if (Yield > 0)
		{
			return IsDepositInRange(conn, transform.position, m_islandLevel, SyncDistance + (currentlyVisible ? GlobalConfig<GameplayConfig>.Value.SyncHysteresisDistance : 0));
		}
		return false;
	}

	/// <summary>
	/// Per-frame cache of each connection's train, keyed by connection id, so observer checks for
	/// many deposits in one frame look up the boarded drillship once per connection.
	/// </summary>
	private static int m_trainCacheFrame = -1;
	private static ArrayStore<(Train train, bool isLoaded)> m_trainCache = new (16);

	private static bool IsDepositInRange(NetworkConnection connection, Vector3 depositPosition, int depositLevel, float distance)
	{
		// The first check in a new frame clears the cache, so train data from earlier frames is
		// never reused.
		if (m_trainCacheFrame != Time.frameCount)
		{
			m_trainCache.Clear();
			m_trainCacheFrame = Time.frameCount;
		}
		ref var connectionTrain = ref m_trainCache.GetOrAdd(connection.connectionId);
		if (!connectionTrain.isLoaded)
		{
			var wagons = connection.GetBoardedDrillship();
			connectionTrain.train = wagons != null ? wagons.Train : null;
			connectionTrain.isLoaded = true;
		}

		if (connectionTrain.train != null && connectionTrain.train.TravelLevel == depositLevel)
		{
			// Distance is measured on the XZ plane only, comparing squared lengths.
			if (Vector2.SqrMagnitude(connectionTrain.train.TravelPosition - depositPosition.GetXZ()) < distance * distance)
			{
				return true;
			}
		}
		return false;
	}

	public void HandleTargetReached(Train train)
	{
		if (NetworkServer.active && train.TryGetComponentSafe(out OnlineCargo cargo) && Yield > 0)
		{
			// The whole current yield is mined at once, and the first wagon's game object is
			// passed with the event.
			var evnt = this.Mine(Yield, 1.0f, train.netIdentity, cargo, train.Wagons.Wagons.At(0).Wagon.GetGameObject());
			SendNotification(train, evnt);
		}
	}

	private static void SendNotification(Train train, in MiningEvent evnt)
	{
		if (train.TryGetComponent(out TrainCrew crew))
		{
			for(int i = 0; i < Player.Players.Count; ++i)
			{
				var player = Player.Players[i];
				if (player.connectionToClient != null && player.connectionToClient.isReady && crew.CanUse(player.gameObject))
				{
					// evnt is an in parameter, so a local copy is made before calling SendRpc for
					// each player.
					var evntToSend = evnt;
					evntToSend.SendRpc(player.connectionToClient);
				}
			}
		}
	}
}
