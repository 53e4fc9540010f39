/*
 * Sends one "GraphicsSettings" analytics record when the application quits, as long as
 * GameAnalytics is active and the analytics option is on. The record holds the screen resolution,
 * the full-screen mode and the current graphics options.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using GameAnalyticsSDK.Wrapper;

public class GameAnalyticsGraphicsSettings : MonoBehaviour
{
	/// <summary>
	/// Runs only on quit, so the record reflects the settings in use at the end of the session
	/// rather than any earlier choices.
	/// </summary>
	void OnApplicationQuit()
	{
		if (GameAnalytics.IsActive)
		{
			if(Options.Instance.Analytics)
			{
				using (GameAnalytics.TmpCustomFields.Temporary())
				{
					GameAnalytics.TmpCustomFields.Add("currentResolution", Screen.currentResolution);
					GameAnalytics.TmpCustomFields.Add("fullScreenMode", Screen.fullScreenMode);
					// Boolean options are sent as 1 or 0 instead of true or false.
					GameAnalytics.TmpCustomFields.Add("CustomQuality", Options.Instance.CustomQuality == true ? 1 : 0);
					GameAnalytics.TmpCustomFields.Add("Antialiasing", Options.Instance.Antialiasing);
					GameAnalytics.TmpCustomFields.Add("VSync", Options.Instance.VSync == true ? 1 : 0);
					GameAnalytics.TmpCustomFields.Add("FPSLimit", Options.Instance.FpsLimit);
					GameAnalytics.TmpCustomFields.Add("RenderQuality", Options.Instance.RenderQuality);
					GameAnalytics.TmpCustomFields.Add("TextureMipLimit", Options.Instance.TextureMipLimit);
					GameAnalytics.TmpCustomFields.Add("ShadowMode", Options.Instance.ShadowMode);
					GameAnalytics.TmpCustomFields.Add("ShadowQuality", Options.Instance.ShadowQuality);
					GameAnalytics.TmpCustomFields.Add("AmbientOcclusion", Options.Instance.SsaoQuality);
					GameAnalytics.TmpCustomFields.Add("Bloom", Options.Instance.BloomQuality);
					// Lod and grass density are scaled to whole percentages and rounded; for
					// example, a Lod of 1.25 becomes 125.
					GameAnalytics.TmpCustomFields.Add("Lod", (int)Math.Round(Options.Instance.Lod * 100));
					GameAnalytics.TmpCustomFields.Add("GrassDensity", (int)Math.Round(Options.Instance.GrassDensity * 100));
					GameAnalytics.TmpCustomFields.Add("Fov", Options.Instance.Fov);
					
					GameAnalyticsEventData data = new GameAnalyticsEventData
					{
						custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields),
						event_id = "GraphicsSettings"
					};
					GameAnalyticsSender.AddData(ref data);
				}
			}
		}
	}
}
