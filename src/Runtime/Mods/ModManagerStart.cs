using UnityEngine;

/// <summary>
/// Starts the mod system before the first scene, once Steam has started (before the splash screen): Steam mods need it
/// </summary>
internal static class ModManagerStart
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Init()
	{
		ModManager.Init();
	}
}
