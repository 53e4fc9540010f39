/// <summary>
/// Why a mod could not be loaded, downloaded or resolved (None when it could)
/// </summary>
public enum ModLoadError
{
	None = 0,
	InvalidId,
	FileNotFound,
	MissingPath,
	NotInstalled,
	SteamNotAvailable,
	SteamDownloadItemFailed,
	SteamDependencyLoadFailed,
	WorkshopItemDeleted,
	WorkshopItemAccessDenied,
	VersionNotAvailable,
	WrongVersion,
	ClientOnlyDependsOnNonClientOnly,
	CyclicDependencyBroken,
	EditorNotAvailable,
}
