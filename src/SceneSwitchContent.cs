/*
 * Shows one of two objects on enable, based on whether the active scene matches a configured name
 * or build index. The check runs only in OnEnable, so a later scene change has no effect until the
 * component is re-enabled.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneSwitchContent : MonoBehaviour
{
    public GameObject SceneContent;
    public GameObject NonSceneContent;
    public string SceneNameOrIndex;

    public bool InScene
    {
        get
        {
            var scene = SceneManager.GetActiveScene();
            // Text that parses as an integer, e.g. "2", is compared with buildIndex; anything else
            // is compared with the scene name, ignoring case.
            if (int.TryParse(SceneNameOrIndex, out int index))
                return index == scene.buildIndex;

            return scene.name.Equals(SceneNameOrIndex, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    void OnEnable()
    {
        var inScene = InScene;
        if (SceneContent != null)
            SceneContent.SetActive(inScene);
        if (NonSceneContent != null)
            NonSceneContent.SetActive(!inScene);
    }
}
