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

	/// <summary>
	/// Packs a flag into the lowest bit of the value (small values stay small for packed writing)
	/// </summary>
	public static uint PackFlag(uint value, bool isFullSync)
	{
		return value << 1 | (isFullSync ? 1u : 0u);
	}

	/// <summary>
	/// Value and flag packed by <see cref="PackFlag"/>
	/// </summary>
	public static (uint value, bool flag) UnpackFlag(uint packed)
	{
		return (packed >> 1, (packed & 1u) != 0);
	}

	/// <summary>
	/// Reinterprets the bytes of a value as another type of the same size
	/// </summary>
	public static unsafe TTo Cast<TFrom, TTo>(TFrom value) where TFrom : unmanaged where TTo : unmanaged
	{
		return *(TTo*)&value;
	}
}
