using System.Linq;
using UnityEngine;

/// <summary>
/// Starts the mod system before the first scene, once Steam has started (before the splash screen): Steam mods need it;
/// then sets the game's data bundles loading, followed by the active mods' bundles, and applies the saved options
/// </summary>
internal static class ModManagerStart
{
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Init()
	{
		ModManager.Init();
		GameDataLoader.Init(GameConstants.DataBundles.Select(s => new AssetBundleInfo(System.IO.Path.Combine(GameConstants.BundlePath, s), false)).Concat(ModManager.ActiveModBundles).ToList());
		Options.Instance.Apply();
	}
}
