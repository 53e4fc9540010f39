using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

// A preview object shown under a UI prefab while it is edited outside play mode; the player has none.
public static class EditorPreviewHelper
{
#if UNITY_EDITOR
    private const string PreviewName = "[Preview]";
#endif

    // The preview prefab chosen under the key, else the prefab named 'defaultName'.
    public static GameObject GetPrefab(string key, string defaultName)
    {
#if UNITY_EDITOR
        string path = EditorPrefs.GetString(key);
        string[] found = string.IsNullOrEmpty(path) ? AssetDatabase.FindAssets(defaultName + " t:Prefab") : null;
        if (found != null)
            path = found.Length > 0 ? AssetDatabase.GUIDToAssetPath(found[0]) : null;
        return path != null ? AssetDatabase.LoadAssetAtPath<GameObject>(path) : null;
#else
        return null;
#endif
    }

    public static void SetPrefab(string key, GameObject prefab)
    {
#if UNITY_EDITOR
        EditorPrefs.SetString(key, prefab != null ? AssetDatabase.GetAssetPath(prefab) : string.Empty);
#endif
    }

    public static void ShowPreview(GameObject prefab, Transform parent)
    {
#if UNITY_EDITOR
        HidePreviews(parent);
        if (prefab == null || Application.isPlaying)
            return;
        var preview = Object.Instantiate(prefab, parent, false);
        preview.name = PreviewName;
        preview.hideFlags = HideFlags.DontSave | HideFlags.NotEditable;
#endif
    }

    public static void HidePreviews(Transform parent)
    {
#if UNITY_EDITOR
        for (int i = parent.childCount - 1; i >= 0; i--)
            if (parent.GetChild(i).name == PreviewName)
                Object.DestroyImmediate(parent.GetChild(i).gameObject);
#endif
    }
}
