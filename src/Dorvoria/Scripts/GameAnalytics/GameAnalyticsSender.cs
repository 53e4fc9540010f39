/*
 * Batches analytics records in memory and posts them as one request. AddData stamps each record
 * with user id, build, platform and UTC time and appends it to the shared list. When no flush is
 * pending, AddData also schedules Send through SchedulerHelper with m_timer. Send serializes the
 * whole list, posts it, empties the list and clears m_ticking so that the next record schedules a
 * new flush. Application quit flushes a pending batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Rock.Scheduler;
using UnityEngine;
using UnityEngine.Networking;

public static class GameAnalyticsSender
{
	/// <summary>
	/// JsonUtility cannot serialize a bare list at top level, so the records sit in a field of this
	/// wrapper.
	/// </summary>
	[Serializable]
	private struct ListWrapper
	{
		public List<GameAnalyticsEventData> Payload;
	}

	private static readonly string m_gameAnalyticsSignKey = "YOUR_SIGN_KEY";
	private static readonly string m_gameAnalyticsUrl = "https://script.google.com/macros/s/YOUR_SCRIPT_ID/exec";
	private static readonly int m_timer = 180;
	private static readonly string m_userId = null;
	private static readonly string m_platform = null;
	private static readonly string m_version = null;
	/// <summary>
	/// True while a scheduled flush is pending.
	/// </summary>
	private static bool m_ticking = false;
	
	private static ListWrapper m_list = new ListWrapper()
	{
		Payload = new List<GameAnalyticsEventData>(32)
	};

	static GameAnalyticsSender()
	{
		ApplicationCallbacks.EndOnApplicationQuit += OnApplicationQuit;
		m_platform = Application.platform.ToString();
		m_version = Application.version;
		// User id stays null in the editor or when the store client is not initialized.
		if (!Application.isEditor && Steam.IsInitialized)
		{
			m_userId = "steam_" + Steam.SteamUserId;
		}
	}
	
	private static void OnApplicationQuit()
	{
		if (m_ticking)
		{
			Send();
		}
	}

	public static void AddData(ref GameAnalyticsEventData analyticsEvent)
	{
		analyticsEvent.user_id = m_userId;
		analyticsEvent.build = m_version;
		analyticsEvent.platform = m_platform;
		analyticsEvent.time = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss");
		m_list.Payload.Add(analyticsEvent);
		if (!m_ticking)
		{
			m_ticking = true;
			var task = TaskHandlerObject<object>.Create(null, s =>
			{
				Send();
			});
			SchedulerHelper.OnUpdate(m_timer, ref task, true);
		}
	}

	private static void Send()
	{
		if (m_list.Payload.Count > 0)
		{
			Send(JsonUtility.ToJson(m_list))
				.completed +=
				x => OnCompleted((UnityWebRequestAsyncOperation)x);
			// The list is cleared right after serializing, so records added while the request runs
			// go into the next batch.
			m_list.Payload.Clear();
		}

		m_ticking = false;
	}
	
	private static void OnCompleted(UnityWebRequestAsyncOperation operation)
	{
		var response = operation.webRequest.downloadHandler.text;
		// An empty response makes ReadLine return null, which is also logged as an error.
		if (new StringReader(response).ReadLine() != "SUCCESS")
		{
			Debug.LogError("Error sending analytics events: " + response);
		}
	}

	/// <summary>
	/// Body is gzip-compressed UTF-8 JSON, then base64, sent as UTF-8 bytes; the gzip stream is
	/// disposed before ToArray so its final block is written.
	/// </summary>
	private static byte[] PrepareData(string payload)
	{
		byte[] bytes;
		using (var memoryStream = new MemoryStream())
		{
			using (var zipStream = new GZipStream(memoryStream, CompressionLevel.Optimal))
			{
				var utf8Bytes = Encoding.UTF8.GetBytes(payload);
				zipStream.Write(utf8Bytes, 0, utf8Bytes.Length);
			}
			bytes = memoryStream.ToArray();
		}
		var base64String = Convert.ToBase64String(bytes);
		return Encoding.UTF8.GetBytes(base64String);
	}

	/// <summary>
	/// Signs the uncompressed JSON: SHA-256 of payload plus sign key, base64-encoded, then
	/// URL-escaped for the id query parameter.
	/// </summary>
	private static string GetHashArgument(string payload)
	{
		return UnityWebRequest.EscapeURL(Convert.ToBase64String(
			new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(payload + m_gameAnalyticsSignKey))));
	}

	public static UnityWebRequestAsyncOperation Send(string payload)
	{
		var request = new UnityWebRequest(m_gameAnalyticsUrl + "?id=" + GetHashArgument(payload), "POST");
		request.uploadHandler = new UploadHandlerRaw(PrepareData(payload));
		request.uploadHandler.contentType = "application/octet-stream";
		request.downloadHandler = new DownloadHandlerBuffer();
		return request.SendWebRequest();
	}
}
