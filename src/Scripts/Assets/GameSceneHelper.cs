/*
 * Raises OnMainMenuLoaded when the menu scene loads and OnGameLoaded when the loaded scene holds
 * the current Island, ignoring other scenes.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class GameSceneHelper
{
	public static event Action<Scene> OnMainMenuLoaded;
	public static event Action<Scene> OnGameLoaded;

    static GameSceneHelper()
    {
        // Removing before adding keeps the handler from being attached twice.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // The menu path is checked first, so a menu scene never raises OnGameLoaded.
        if (scene.path == GameConstants.EffectiveMenuScenePath)
        {
            OnMainMenuLoaded?.Invoke(scene);
            return;
        }

        if (Island.Current != null && Island.Current.gameObject.scene == scene)
        {
            OnGameLoaded?.Invoke(scene);
            return;
        }
    }
}
