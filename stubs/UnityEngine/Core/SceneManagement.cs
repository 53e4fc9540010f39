// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are loaded by name or path into an empty scene
// (no scene data exists here), single loads unload the other scenes (objects not marked DontDestroyOnLoad are destroyed),
// loads complete on the next frame and raise sceneLoaded / sceneUnloaded. Build indices are given
// in the order in which scenes are first named.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    [Serializable]
    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        private int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneManager.Data Data => SceneManager.Get(m_Handle);
        public int handle => m_Handle;
        public bool IsValid() => Data != null;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public string path => Data?.path ?? "";
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public GameObject[] GetRootGameObjects() => SceneManager.Roots(m_Handle).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public class SceneManager
    {
        internal class Data { public int handle, buildIndex; public string name, path; public bool loaded; }

        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly List<Data> s_Scenes = new List<Data>();
        private static readonly Data s_DontDestroy = new Data { handle = DontDestroyOnLoadHandle, buildIndex = -1, name = "DontDestroyOnLoad", path = "", loaded = true };
        private static readonly List<string> s_BuildPaths = new List<string>();
        private static int s_NextHandle = 1, s_Active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static int sceneCount => s_Scenes.Count;
        public static int sceneCountInBuildSettings => s_BuildPaths.Count;

        internal static Data Get(int handle) => handle == DontDestroyOnLoadHandle ? s_DontDestroy : s_Scenes.Find(s => s.handle == handle);
        internal static string BuildPath(int index) => index >= 0 && index < s_BuildPaths.Count ? s_BuildPaths[index] : "";

        internal static IEnumerable<GameObject> Roots(int handle) => Object.FindAll(typeof(GameObject), true).Cast<GameObject>()
            .Where(g => g.transform.parent is null && g.m_SceneHandle == handle);
        internal static int RootIndex(GameObject go) => Roots(go.m_SceneHandle).ToList().IndexOf(go);

        internal static int HandleForNewObject()
        {
            if (s_Active == 0) { var d = Add("", ""); d.loaded = true; s_Active = d.handle; }
            return s_Active;
        }

        private static Data Add(string name, string path)
        {
            if (path.Length > 0 && !s_BuildPaths.Contains(path)) s_BuildPaths.Add(path);
            var d = new Data { handle = s_NextHandle++, name = name, path = path, buildIndex = path.Length > 0 ? s_BuildPaths.IndexOf(path) : -1 };
            s_Scenes.Add(d);
            return d;
        }

        private static Data AddByName(string sceneName)
        {
            // Any name that matches no build path is itself taken as the path and registered as a
            // new build entry, so an unknown scene still loads (empty) and gets a build index;
            // Unity logs an error and loads nothing for a scene that is not in the build settings.
            var path = sceneName.EndsWith(".unity") ? sceneName : s_BuildPaths.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p) == sceneName) ?? sceneName;
            return Add(Path.GetFileNameWithoutExtension(path), path);
        }

        internal static Scene BeginFirstScene(string path)
        {
            var d = Get(s_Active);
            if (d != null && d.path.Length == 0 && d.name.Length == 0) s_Scenes.Remove(d);
            var first = AddByName(string.IsNullOrEmpty(path) ? "Untitled" : path);
            if (d != null && !s_Scenes.Contains(d)) { d.name = first.name; d.path = first.path; d.buildIndex = first.buildIndex; s_Scenes[s_Scenes.IndexOf(first)] = d; first = d; }
            s_Active = first.handle;
            return new Scene(first.handle);
        }

        internal static void FinishLoad(Scene scene, LoadSceneMode mode)
        {
            var d = scene.Data; if (d == null) return;
            d.loaded = true;
            if (mode == LoadSceneMode.Single)
                foreach (var other in s_Scenes.Where(s => s != d).ToArray()) Unload(other);
            if (mode == LoadSceneMode.Single) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        private static void Unload(Data d)
        {
            foreach (var go in Roots(d.handle).ToArray()) Object.DestroyNow(go);
            s_Scenes.Remove(d);
            if (s_Active == d.handle) s_Active = s_Scenes.FirstOrDefault(s => s.loaded)?.handle ?? 0;
            if (d.loaded) sceneUnloaded?.Invoke(new Scene(d.handle));
            d.loaded = false;
        }

        public static Scene GetActiveScene() => new Scene(HandleForNewObject());
        public static bool SetActiveScene(Scene scene)
        {
            var d = scene.Data;
            if (d == null || !d.loaded || d == s_DontDestroy) return false;
            s_Active = d.handle;
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].handle);
        public static Scene GetSceneByPath(string scenePath) => new Scene(s_Scenes.Find(s => s.path == scenePath)?.handle ?? 0);
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            // Non-root objects and invalid scenes are ignored here without any message; Unity
            // throws an ArgumentException in both cases.
            if (go.transform.parent is null && scene.IsValid()) go.m_SceneHandle = scene.handle;
        }

        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { var s = Begin(AddByName(sceneName), parameters.loadSceneMode, out _); return s; }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(sceneBuildIndex, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, new LoadSceneParameters(mode));
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { Begin(AddByName(sceneName), parameters.loadSceneMode, out var op); return op; }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var path = BuildPath(sceneBuildIndex);
            if (path.Length == 0) { Debug.LogError($"Scene with build index: {sceneBuildIndex} couldn't be loaded because it has not been added to the build settings"); return null; }
            return LoadSceneAsync(path, mode);
        }

        private static Scene Begin(Data d, LoadSceneMode mode, out AsyncOperation op)
        {
            var scene = new Scene(d.handle);
            op = new AsyncOperation(() => FinishLoad(scene, mode));
            return scene;
        }
    }

    public static class SceneUtility
    {
        public static string GetScenePathByBuildIndex(int buildIndex) => SceneManager.BuildPath(buildIndex);
    }
}
