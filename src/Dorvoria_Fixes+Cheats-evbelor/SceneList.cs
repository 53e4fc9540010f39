/*
 * Keeps a container of buttons in step with the scenes in the build settings, re-checked every
 * frame and also in edit mode. Each button's sibling index is used as its scene build index, so
 * button order must follow build order.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SceneList : MonoBehaviour {

    public GameObject ButtonContainer;
    public GameObject ButtonPrefab;

    public void Update() {
	    if (ButtonContainer != null && ButtonPrefab != null) {
	        ButtonContainer.Ensure(ButtonPrefab, SceneManager.sceneCountInBuildSettings,
                this, (s, btn) => {
                    s.SetupButton(btn);
                });
	    }
    }

    private void SetupButton(GameObject btn) {
	    int index = btn.transform.GetSiblingIndex();
	    string path = SceneUtility.GetScenePathByBuildIndex(index);
	    // The label is the scene file name, e.g. a path ending in "Menu.unity" shows "Menu".
	    btn.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = 
            System.IO.Path.GetFileNameWithoutExtension(path);

        btn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(delegate { LoadScene(index); });
	}

	/// <summary>
	/// Loading runs only in play mode, because the component also runs in the editor.
	/// </summary>
	private void LoadScene(int index) {
		if (Application.isPlaying) SceneManager.LoadScene(index);
	}
}
