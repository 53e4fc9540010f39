/*
 * Static cache for one remote news text file. Refresh clears earlier results, disposes any request
 * in flight and starts a new GET, and OnCompleted stores the body or an error message, then
 * releases the request. IsLoaded becomes true once either content or an error is set.
 */
using UnityEngine;
using UnityEngine.Networking;

public class News
{
	public static readonly string Url =
		"https://downloads.example/news.txt";

	private static string m_content;
	private static string m_error;
	private static UnityWebRequestAsyncOperation m_request;

	public static bool IsLoaded => m_content != null || m_error != null;
	public static bool IsError => m_error != null;
	public static string Error => m_error;
	public static string Content => m_content;

	/// <summary>
	/// With no request in flight, progress reads as 1, whether loading finished or never started.
	/// </summary>
	public static float Progress => m_request != null ? m_request.progress : 1.0f;

	public static UnityWebRequestAsyncOperation Request => m_request;

	public static UnityWebRequestAsyncOperation Refresh()
	{
		m_content = null;
		m_error = null;

		m_request?.webRequest.Dispose();
		m_request = null;

		if (m_request == null)
		{
			var request = UnityWebRequest.Get(Url);
			request.downloadHandler = new DownloadHandlerBuffer();

			m_request = request.SendWebRequest();
			m_request.completed += OnCompleted;
		}


		return m_request;
	}

	private static void OnCompleted(AsyncOperation obj)
	{
		var request = (UnityWebRequestAsyncOperation)obj;

		// Completions of requests replaced by a later Refresh are ignored.
		if (request == m_request)
		{
			try
			{
				m_content = DownloadHandlerBuffer.GetContent(request.webRequest);
				// On connection and protocol failures m_error is set while m_content keeps any
				// body received.
				m_error = request.webRequest.result == UnityWebRequest.Result.ConnectionError ||
				          request.webRequest.result == UnityWebRequest.Result.ProtocolError
					? request.webRequest.error
					: null;

				if (m_error != null)
				{
					Debug.LogError("Error: " + request.webRequest.responseCode);
				}
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
				m_content = null;
				m_error = exception.Message;
			}

			m_request.webRequest.Dispose();
			m_request = null;
		}
	}
}
