/// <summary>
/// Packs marker flags into a byte: hidden is 0, a negative level is 1, otherwise 2 + level × 2 +
/// surface. E.g. level 3 on the surface gives 9, which Decompress turns back into level 3 with
/// surface set.
/// </summary>
public struct TaskMarkerFlags
{
	public bool Visible;
	public bool Surface;
	public int IslandLevel;

	public TaskMarkerFlags(bool visible, bool surface, int islandLevel)
	{
		Visible = visible;
		Surface = surface;
		IslandLevel = islandLevel;
	}

	public TaskMarkerFlags(in TaskMarkerData data) : this(data.Visible, data.Surface, data.IslandLevel)
	{ }

	public byte Compress()
	{
		if (!Visible)
			return 0;
		if (IslandLevel < 0)
			return 1;
		return (byte)(2 + IslandLevel * 2 + (Surface ? 1 : 0));
	}

	public static TaskMarkerFlags Decompress(int data)
	{
		if (data == 0)
			return default;
		if (data == 1)
			return new TaskMarkerFlags(true, false, -1);
		return new TaskMarkerFlags(true, data % 2 == 1, (data - 2) / 2);
	}
}
