/// <summary>Finds a value into the cache when it is not cached yet; returns whether a value is available.</summary>
public delegate bool TryCacheDelegate<T>(ref T value);
