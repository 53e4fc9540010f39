/*
 * Sends a "PlayerStatus" analytics record at a fixed interval from a coroutine that OnEnable
 * starts and OnDisable stops. Each tick gathers the local player's position and held item, the
 * player count and the average frame rate. It adds per-module counts for the player's primary
 * drillship, gathered by TryGetModules, and the name of the difficulty profile.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using GameAnalyticsSDK;
using GameAnalyticsSDK.Events;
using GameAnalyticsSDK.Wrapper;

public class GameAnalyticsPlayerStatus : MonoBehaviour
{
	/// <summary>
	/// Time in seconds it takes between sending events
	/// </summary>
	[SerializeField, Range(30, 600), Tooltip("Time in seconds it takes between sending events")]
	private float m_time = 30.0f;
	private Tools m_tools;
    private TrainCrewMember m_crewMember;
    private TrainCore m_train;
    /// <summary>
    /// A static scratch dictionary reused on each tick for module counts; it is emptied after its
    /// entries are copied into the custom fields.
    /// </summary>
    private static Dictionary<string, int> m_modules = new Dictionary<string, int>();
	
	void OnEnable()
    {
        if (Options.Instance.Analytics)
        {
            StartCoroutine(SendData());
		}
    }

    void OnDisable()
    {
        StopAllCoroutines();
    }

    IEnumerator SendData()
    {
        while (true)
        {
            // The 30-second floor also applies if m_time is set below the inspector range; for
            // example, a value of 10 still waits 30 seconds.
            yield return new WaitForSeconds(Mathf.Max(m_time, 30.0f));
            if (GameAnalytics.IsActive)
            {
				if(Options.Instance.Analytics)
				{
					// A tick without a local player sends nothing, but the loop keeps running.
					if (Player.Local != null)
					{
						using (GameAnalytics.TmpCustomFields.Temporary())
						{
							GameAnalytics.TmpCustomFields.Add("position", JsonUtility.ToJson(Player.Local.transform.position));
							
							if (Player.Local.TryCacheComponent(ref m_tools) && m_tools.ActiveTool != null)
							{
								GameAnalytics.TmpCustomFields.Add("item", m_tools.ActiveTool.Item.name);
							}
							else
							{
								GameAnalytics.TmpCustomFields.Add("item", "none");
							}
							
							GameAnalytics.TmpCustomFields.Add("numberOfPlayers", Player.Players.Count);
							// The averaged value is inverted into frames per second; for example,
							// 0.02 gives 50.
							GameAnalytics.TmpCustomFields.Add("FPS", (int)Mathf.Round(1.0f / (float)Fps.GetAverage(3.0f)));
							
							using (m_modules.Temporary())
							{
								if (TryGetModules(m_modules))
								{
									foreach(var module in m_modules)
									{
										// Each module name becomes its own field, with spaces
										// replaced by underscores; for example, a module named
										// "Big Drill" counted twice gives Big_Drill = 2.
										GameAnalytics.TmpCustomFields.Add(module.Key.Replace(" ", "_"), module.Value);
									}
									m_modules.Clear();
								}
							}

							// A difficulty whose original profile matches no configured profile is
							// reported as "Custom".
							GameSettingsProfile profile = GlobalConfig<GameProfilesConfig>.Value.Profiles.FirstOrDefault(s => s.AssetId == GameSettings.Current.OriginalProfile);
							GameAnalytics.TmpCustomFields.Add("Difficulty", profile != null ? profile.name : "Custom");

							GameAnalyticsEventData data = new GameAnalyticsEventData
							{
								custom_fields = GA_Wrapper.DictionaryToJsonString(GameAnalytics.TmpCustomFields),
								event_id = "PlayerStatus"
							};
							GameAnalyticsSender.AddData(ref data);
						}
					}
                }
            }
        }
    }

    public bool TryGetModules(Dictionary<string, int> results)
    {
        // Returns false when the local player has no crew member or the primary drillship has no
        // TrainCore. Otherwise it adds one per module to the count stored under that module's item
        // name.
        if(Player.Local.TryCacheComponentSafe(ref m_crewMember) && m_crewMember.PrimaryDrillship.TryCacheComponentSafe(ref m_train))
        {
            foreach (var module in m_train.Modules)
            {
                results[module.Module.Item.name] = results.GetValueOrDefault(module.Module.Item.name) + 1;
            }
            return true;
        }
        return false;
    }
}
