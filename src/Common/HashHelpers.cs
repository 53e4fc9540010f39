public static class HashHelpers
{
	/// <summary>
	/// Combines two hash codes into one (order matters)
	/// </summary>
	public static int Combine(int h1, int h2)
	{
		unchecked
		{
			return ((h1 << 5) + h1) ^ h2;
		}
	}
}
