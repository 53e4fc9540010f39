/// <summary>
/// Defines four workshop category tag strings as constants and gathers them, in declaration order,
/// into the shared AllTags list.
/// </summary>
public static class WorkshopCategoryTags
{
	public const string Mod = "Mod";
	public const string PaintJob = "Paint job";
	public const string Decal = "Decals";
	public const string Drillship = "Drillships";
	
	public static readonly ArrayReader<string> AllTags = new string[]
	{
        Mod,
		PaintJob,
		Decal,
		Drillship
	};
}
