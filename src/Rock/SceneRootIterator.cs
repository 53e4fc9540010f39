using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>The root game objects of scenes.</summary>
public static class SceneRootIterator
{
    public static IEnumerable<GameObject> ActiveScene => SceneManager.GetActiveScene().GetRootGameObjects();
}
