using System.Collections.Generic;
using Steamworks;
using UnityEngine;

/// <summary>Keeps the call results of Steam calls alive until they complete; a call Steam did not start fails at once.</summary>
public static class SteamCallStore<T>
{
	private static readonly List<CallResult<T>> m_pending = new List<CallResult<T>>();

	public static void Queue(SteamAPICall_t call, CallResult<T>.APIDispatchDelegate callback)
	{
		if (call.m_SteamAPICall == SteamAPICall_t.Invalid.m_SteamAPICall)
		{
			Debug.LogWarning($"Steam call refused ({typeof(T).Name}): " + (Steam.IsInitialized ? "invalid call" : "Steam is not available"));
			callback(default, true);
			return;
		}

		CallResult<T> result = null;
		result = new CallResult<T>((param, ioFailure) =>
		{
			m_pending.Remove(result);
			result.Dispose();
			callback(param, ioFailure);
		});
		result.Set(call);
		m_pending.Add(result);
	}
}
