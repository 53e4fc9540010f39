using System;

/// <summary>
/// Workshop tags an upload can carry, named as on the workshop (multiplayer mode tags, category tags)
/// </summary>
[Flags]
public enum ModTags
{
	None = 0,
	SinglePlayer = 1 << 0,
	ClientServer = 1 << 1,
	Server = 1 << 2,
	Client = 1 << 3,
	Mod = 1 << 4,
	Decals = 1 << 5,
	Drillships = 1 << 6,
}
