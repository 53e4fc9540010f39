/// <summary>
/// Names integer area indices. The numbers are not consecutive (3, 11 to 15 and 17 are unused), so
/// they are fixed identifiers rather than positions in a list, and renumbering one changes which
/// area it selects.
/// </summary>
public static class Areas
{
    public static readonly int Walkable = 0;
	public static readonly int NotWalkable = 1;
	public static readonly int Jump = 2;
	public static readonly int Door = 4;
	public static readonly int Ladder = 5;
	public static readonly int Flyable = 6;
    
	public static readonly int Boulder = 7;
	public static readonly int Interior = 8;
	public static readonly int Structure = 9;
	public static readonly int Terrain = 10;

	public static readonly int SubSoil = 16;
	public static readonly int SubMagma = 18;
	public static readonly int SubHotMagma = 19;
	public static readonly int SubSandstone = 20;
	public static readonly int SubGranite = 21;
	public static readonly int SubLandingSite = 22;
}
