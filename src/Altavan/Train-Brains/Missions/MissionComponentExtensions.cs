/*
 * Gets typed mission data by checking whether the provider also implements IDataProvider<T>.
 * GetData returns the caller's default when it does not.
 */
using UnityEngine;

public static class MissionComponentExtensions
{
	public static T GetData<T>(this IDataProvider mission, T defaultData = default(T)) where T : IData
	{
		if (TryGetData<T>(mission, out var data))
		{
			return data;
		}
		else
		{
			return defaultData;
		}
	}

	public static bool TryGetData<T>(this IDataProvider mission, out T data) where T : IData
	{
		if (mission is IDataProvider<T> missionData)
		{
			data = missionData.Data;
			return true;
		}
		else
		{
			data = default(T);
			return false;
		}
	}
}
