using System;

/// <summary>
/// Values and names of an enum, read once (in declaration order: Names[i] is the name of Values[i])
/// </summary>
public static class EnumCache<T> where T : struct, Enum
{
	public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));
	public static readonly string[] Names = Array.ConvertAll(Values, s => s.ToString());
}

public static class EnumCacheExtensions
{
	public static string GetName<T>(this T value) where T : struct, Enum
	{
		int index = Array.IndexOf(EnumCache<T>.Values, value);
		return index >= 0 ? EnumCache<T>.Names[index] : value.ToString();
	}
}
