using UnityEngine;

/// <summary>
/// Preview content shown in the editor under UI that gets its content at run time (a details UI shows the details of
/// a prefab the developer picks, kept in the editor's preferences). Previews are never saved; a running game has none.
/// </summary>
public static class EditorPreviewHelper
{
    private const string PreviewName = "[Preview]";

    /// <summary>The prefab picked for the preferences key, else the asset of the default name; none outside the editor.</summary>
    public static GameObject GetPrefab(string prefsKey, string defaultAssetName)
    {
#if UNITY_EDITOR
        string path = UnityEditor.EditorPrefs.GetString(prefsKey, string.Empty);
        if (string.IsNullOrEmpty(path))
        {
            var guids = UnityEditor.AssetDatabase.FindAssets(defaultAssetName + " t:GameObject");
            path = guids.Length > 0 ? UnityEditor.AssetDatabase.GUIDToAssetPath(guids[0]) : string.Empty;
        }
        return UnityEditor.AssetDatabase.LoadAssetAtPath<GameObject>(path);
#else
        return null;
#endif
    }

    public static void SetPrefab(string prefsKey, GameObject prefab)
    {
#if UNITY_EDITOR
        UnityEditor.EditorPrefs.SetString(prefsKey, prefab != null ? UnityEditor.AssetDatabase.GetAssetPath(prefab) : string.Empty);
#endif
    }

    /// <summary>Shows an unsaved instance of the prefab under the parent while not playing.</summary>
    public static void ShowPreview(GameObject prefab, Transform parent)
    {
        if (Application.isPlaying || prefab == null)
            return;
        HidePreviews(parent);
        var preview = Object.Instantiate(prefab, parent, false);
        preview.name = PreviewName;
        preview.hideFlags = HideFlags.DontSave;
    }

    public static void HidePreviews(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            var child = parent.GetChild(i).gameObject;
            if (child.name == PreviewName && (child.hideFlags & HideFlags.DontSave) == HideFlags.DontSave)
                Object.DestroyImmediate(child);
        }
    }
}
