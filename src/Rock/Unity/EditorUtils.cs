using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

// Editor services for objects changed in edit mode (undo, dirty marks, delayed calls...); plain runtime operations in a player.
public static partial class EditorUtils
{
    // Raised after edit-mode changes settle (from the editor's delayed call); never in a player build.
    public static event Action Delayed;

    public static void RecordUndo(this Object obj, string name)
    {
#if UNITY_EDITOR
        UnityEditor.Undo.RecordObject(obj, name);
#endif
    }

    public static void RecordCompleteUndo(this Object obj, string name = "Change")
    {
#if UNITY_EDITOR
        UnityEditor.Undo.RegisterCompleteObjectUndo(obj, name);
#endif
    }

    public static void SetDirty(this Object obj)
    {
#if UNITY_EDITOR
        UnityEditor.EditorUtility.SetDirty(obj);
#endif
    }

    public static T RecordUndoAddComponent<T>(GameObject go) where T : Component
    {
#if UNITY_EDITOR
        if (!Application.isPlaying) return UnityEditor.Undo.AddComponent<T>(go);
#endif
        return go.AddComponent<T>();
    }

    public static void RecordUndoDestroy(Object obj)
    {
#if UNITY_EDITOR
        if (!Application.isPlaying) { UnityEditor.Undo.DestroyObjectImmediate(obj); return; }
#endif
        Object.DestroyImmediate(obj);
    }

    // An instance that keeps its link to the prefab in edit mode.
    public static T Instantiate<T>(T prefab, Transform parent) where T : Object
    {
#if UNITY_EDITOR
        if (!Application.isPlaying) return (T)UnityEditor.PrefabUtility.InstantiatePrefab(prefab, parent);
#endif
        return Object.Instantiate(prefab, parent);
    }

    public static T Instantiate<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Object
    {
#if UNITY_EDITOR
        if (!Application.isPlaying)
        {
            var instance = Instantiate(prefab, parent);
            instance.GetGameObject().transform.SetPositionAndRotation(position, rotation);
            return instance;
        }
#endif
        // Placed before it wakes up, as components read their place in OnEnable (a grid module snaps to its grid).
        return Object.Instantiate(prefab, position, rotation, parent);
    }

    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => SceneManager.LoadSceneAsync(sceneName, parameters);

    // Loads a scene by its asset path, also one that is not in the build settings when playing in the editor.
    public static AsyncOperation LoadSceneAtPathAsync(string scenePath, LoadSceneParameters parameters)
    {
#if UNITY_EDITOR
        return UnityEditor.SceneManagement.EditorSceneManager.LoadSceneAsyncInPlayMode(scenePath, parameters);
#else
        return SceneManager.LoadSceneAsync(scenePath, parameters);
#endif
    }

    public static Scene LoadSceneAtPath(string scenePath, LoadSceneParameters parameters)
    {
#if UNITY_EDITOR
        return UnityEditor.SceneManagement.EditorSceneManager.LoadSceneInPlayMode(scenePath, parameters);
#else
        return SceneManager.LoadScene(scenePath, parameters);
#endif
    }

    // Runs the action once the editor is done with the current change (not from inside OnValidate).
    public static void DelayCall(Action action)
    {
#if UNITY_EDITOR
        UnityEditor.EditorApplication.delayCall += () => { action(); Delayed?.Invoke(); };
#endif
    }

    public static void DelayCall<T>(this T target, Action<T> action) where T : Object
    {
#if UNITY_EDITOR
        DelayCall(() => { if (target != null) action(target); });
#endif
    }

    public static void OnBeforeDomainReload(Action action)
    {
#if UNITY_EDITOR
        UnityEditor.AssemblyReloadEvents.beforeAssemblyReload += () => action();
#endif
    }

    // True when the user cancels.
    public static bool DisplayCancelableProgressBar(string title, string info, float progress)
    {
#if UNITY_EDITOR
        return UnityEditor.EditorUtility.DisplayCancelableProgressBar(title, info, progress);
#else
        return false;
#endif
    }

    public static void ClearProgressBar()
    {
#if UNITY_EDITOR
        UnityEditor.EditorUtility.ClearProgressBar();
#endif
    }

    public static void RepaintSceneView()
    {
#if UNITY_EDITOR
        UnityEditor.SceneView.RepaintAll();
#endif
    }
}
