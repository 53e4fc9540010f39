using System;

public static partial class Utils
{
	/// <summary>
	/// Disposes the value if there is one and clears the reference
	/// </summary>
	public static void DisposeSafe<T>(ref T value) where T : class, IDisposable
	{
		if (value != null)
		{
			value.Dispose();
			value = null;
		}
	}
}
