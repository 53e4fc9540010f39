/// <summary>
/// Mods load group by group (then by LoadOrder, then by id): a mod in an earlier group loads before any mod of a later one
/// </summary>
public enum ModLoadGroup
{
	Early = -1,
	Default = 0,
	Late = 1,
}
