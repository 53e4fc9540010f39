/*
 * Loads the background scene additively through a coroutine that runs only when no load is in
 * progress and the scene is not already loaded; outside the editor the bundle is loaded first,
 * once per process.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the main menu's background scene additively, once; outside the editor its bundle is loaded first.
/// </summary>
public class BackgroundSceneLoader : MonoBehaviour
{
    /// <summary>
    /// Static and set before the load completes, so other loaders never load the bundle a second
    /// time.
    /// </summary>
    private static bool m_bundleLoaded = false;
    private bool m_loading;

    public void StartLoadingBackgroundScene()
    {
        if (!m_loading && !SceneManager.GetSceneByPath(GameConstants.BackgroundScenePath).isLoaded)
        {
            m_loading = true;
            StartCoroutine(LoadBackgroundScene());
        }
    }

    private IEnumerator LoadBackgroundScene()
    {
        if (!Application.isEditor && !m_bundleLoaded)
        {
            m_bundleLoaded = true;
            yield return AssetBundle.LoadFromFileAsync(Path.Combine(GameConstants.BundlePath, GameConstants.BackgroundSceneBundleName));
        }

        yield return SceneManager.LoadSceneAsync(GameConstants.BackgroundScenePath, LoadSceneMode.Additive);
        // After this point the isLoaded check in StartLoadingBackgroundScene blocks any reload.
        m_loading = false;
    }
}
