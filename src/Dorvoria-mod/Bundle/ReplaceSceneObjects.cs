/*
 * After the game scene loads, checks every transform under each root, including inactive ones. For
 * each entry whose name matches, it deactivates the object and, when a replacement prefab is set,
 * instantiates that prefab with the same position, rotation and parent.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Replace scene objects", fileName = "ReplaceSceneObjects")]
public class ReplaceSceneObjects : ModCallbackAsset {
    [System.Serializable]
    public struct Element {
        [NotNull]
        public string Name;
        public GameObject Replacement;
    }

    public Element[] Replacements = EmptyArray<Element>.Value;

    public override void OnGameLoaded(UnityEngine.SceneManagement.Scene gameScene) {
        foreach (var root in gameScene.GetRoots()) {
            foreach (var transform in root.GetComponentsInChildren<Transform>(true)) {
                string gameObjectName = transform.gameObject.name;
                foreach (var rep in Replacements) {
                    // Several entries can match one object; each one deactivates it again and
                    // spawns its own replacement.
                    if (!string.IsNullOrEmpty(rep.Name) && EqualsName(gameObjectName, rep.Name)) {
                        ReplaceObject(transform, rep.Replacement);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matches the exact name, or the name followed by " (", with the prefix compared ignoring
    /// case. For example, "Crate" matches "crate" and "Crate (2)" but not "Crates".
    /// </summary>
    private static bool EqualsName(string gameObjectName, string replacementName) {
        if (!gameObjectName.StartsWith(replacementName, System.StringComparison.OrdinalIgnoreCase)) {
            return false;
        }

        if (gameObjectName.Length == replacementName.Length) {
            return true;
        }

        return gameObjectName.Length >= replacementName.Length + " (".Length &&
               string.CompareOrdinal(gameObjectName, replacementName.Length, " (", 0, " (".Length) == 0;
    }

    public void ReplaceObject(Transform target, GameObject replacement) {
        target.gameObject.SetActive(false);
        if (replacement != null) {
            Instantiate(replacement, target.position, target.rotation, target.parent);
        }
    }
}
