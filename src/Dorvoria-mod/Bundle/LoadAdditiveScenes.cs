/*
 * While the game scene loads, loads each stored scene path additively in array order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[CreateAssetMenu(menuName = "Mods/Load additive scenes", fileName = "LoadAdditiveScenes")]
public class LoadAdditiveScenes : ModCallbackAsset {
    /// <summary>
    /// The paths are serialized but hidden from the inspector.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private string[] m_scenePaths = EmptyArray<string>.Value;

    [HelpBox("Scenes must be part of scene bundle", MessageType = HelpBoxMessageType.Warning)]
    protected bool ValidateScenes => true;

    public override void OnGameLoading(UnityEngine.SceneManagement.Scene gameScene, AsyncOperation loadOperation) {
        foreach (var s in m_scenePaths) {
            EditorUtils.LoadSceneAtPath(s, new LoadSceneParameters(LoadSceneMode.Additive));
        }
    }
}
