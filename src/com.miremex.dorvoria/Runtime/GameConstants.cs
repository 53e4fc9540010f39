/*
 * Holds the fixed content locations: asset bundle file names, scene asset paths under the "Assets"
 * root, the streaming-assets folder bundles are read from, and fixed groups of bundles and scenes.
 * The static constructor copies the modding flag, the content root and an editor path into
 * EditorResources. It runs before the first read of any non-const static member, but not on a read
 * of a const such as ContentRoot, because consts are compiled into the reading code.
 * EffectiveMenuScenePath is the only writable field and starts out as the regular menu scene.
 */
using System.IO;
using UnityEngine;
using Path = System.IO.Path;
using Unity.Mathematics;

public static class GameConstants
{
    public const string PrototypeModDir = "/Samples";
    #region Content

    public const bool IsModdingSDK = false;

    public const string ContentRoot = "Assets";

    /// <summary>
    /// Built from two consts, so this is itself a compile-time constant: "Assets/Samples".
    /// </summary>
    public const string ModPath = ContentRoot + PrototypeModDir;

    public static readonly string BuiltInShadersBundleName = "UnityBuiltInShaders.bundle";

    public static readonly string ScriptsBundleName = "Scripts.bundle";

    public static readonly string CommonBundleName = "Common.bundle";

    public static readonly string MenuSceneBundleName = "MenuScene.bundle";

    public static readonly string IntroSceneBundleName = "IntroScene.bundle";

    public static readonly string IslandSceneBundleName = "IslandScene.bundle";

    public static readonly string BackgroundSceneBundleName = "Background.bundle";

    public static readonly string CommonPath = $"{ContentRoot}/Common";

    public static readonly string MenuScenePath = $"{ContentRoot}/Scenes/MainMenu.unity";

    public static readonly string IslandScenePath = $"{ContentRoot}/Scenes/Island.unity";

    public static readonly string IntroScenePath = $"{ContentRoot}/Scenes/Intro.unity";

    public static readonly string BackgroundScenePath = $"{ContentRoot}/Scenes/Background.unity";

    public static readonly string BootstrapScenePath = $"{ContentRoot}/Scenes/Bootstrap.unity";

    public static readonly string PerformanceTestScenePath = $"{ContentRoot}/Scenes/PerformanceTest.unity";

    public static readonly string CommonConfigAddress = $"{CommonPath}/CommonBundleConfig.asset";

    #endregion

    /// <summary>
    /// Evaluated once, during type initialization, from the player's streaming-assets folder.
    /// </summary>
    public static readonly string BundlePath = Path.Combine(Application.streamingAssetsPath, "Bundles");

    public static readonly ArrayReader<string> BaseBundles = new string[] {BuiltInShadersBundleName, ScriptsBundleName};

    public static readonly ArrayReader<string> MenuBundles = new string[] { MenuSceneBundleName };

    public static readonly ArrayReader<string> DataBundles = new string[] { IslandSceneBundleName };

    /// <summary>
    /// Four scenes are listed; the Background and Bootstrap scenes are not among them.
    /// </summary>
    public static readonly ArrayReader<string> ValidatedScenes = new string[] {MenuScenePath, PerformanceTestScenePath, IslandScenePath, IntroScenePath};

    /// <summary>
    /// Public and not readonly, so other code can point the menu at a different scene; it is
    /// initialized from MenuScenePath.
    /// </summary>
    public static string EffectiveMenuScenePath = MenuScenePath;
    
    static GameConstants()
    {
        EditorResources.IsModSDK = IsModdingSDK;

        EditorResources.ContentRoot = ContentRoot;

        // Resolves to "Assets/Editor".
        EditorResources.Path = $"{ContentRoot}/Editor";
    }
}
