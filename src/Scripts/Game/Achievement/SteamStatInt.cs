/// <summary>
/// Integer stat of the local player (counted offline too, see <see cref="SteamStats"/>)
/// </summary>
public class SteamStatInt
{
	public readonly string Name;
	private int m_value;

	public int Value
	{
		get => m_value;
		set
		{
			m_value = value;
			SteamStats.SetInt(Name, value);
		}
	}

	public SteamStatInt(string name, int value)
	{
		Name = name;
		m_value = value;
	}

	public bool TryGetValue(out int value)
	{
		value = m_value;
		return true;
	}

	/// <summary>
	/// Adds to the stat and returns the new value
	/// </summary>
	public int Increment(int count = 1)
	{
		Value = m_value + count;
		return m_value;
	}
}
