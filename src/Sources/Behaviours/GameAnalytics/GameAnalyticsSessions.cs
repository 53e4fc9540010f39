/*
 * On quit, when the analytics option is on, queues a SessionEnd event valued in minutes since
 * startup, so 90 seconds gives 1.5.
 */
using GameAnalyticsSDK;
using GameAnalyticsSDK.Wrapper;
using UnityEngine;

public class GameAnalyticsSessions : MonoBehaviour
{
	private void OnApplicationQuit()
	{
		if (!Options.Instance.Analytics)
		{
			return;
		}

		using (var dim = GameAnalytics.TmpCustomFields.Temporary())
		{
			var data = new GameAnalyticsEventData();
			data.event_id = "SessionEnd";
			data.custom_fields = "{}";
			data.value = Time.realtimeSinceStartup / 60f;
			GameAnalyticsSender.AddData(ref data);
		}
	}
}
