/*
 * Fires two bool events on enable that report whether the active scene matches a name or build
 * index. The second event gets the negated value, so listeners can bind to either sense.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTrigger : MonoBehaviour
{
    public BoolEvent InSceneEvent;
    public BoolEvent OutSceneEvent;
    public string SceneNameOrIndex;

    public bool InScene
    {
        get
        {
            var scene = SceneManager.GetActiveScene();
            if (int.TryParse(SceneNameOrIndex, out int index))
                return index == scene.buildIndex;

            return scene.name.Equals(SceneNameOrIndex, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    void OnEnable()
    {
        var inScene = InScene;
        InSceneEvent.Invoke(inScene);
        OutSceneEvent.Invoke(!inScene);
    }
}
