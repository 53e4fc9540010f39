using UnityEngine;
using UnityEngine.SceneManagement;

// The root objects of loaded scenes.
public static class SceneRootIterator
{
    public static GameObject[] ActiveScene => SceneManager.GetActiveScene().GetRoots();
}
