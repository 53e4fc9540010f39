/*
 * Groups public actions for starting or loading a game, changing scenes, pausing, opening links
 * and game windows, toggling objects and quitting. Scene changes go through LoadingScreen or
 * SceneManager, and the direct SceneManager loads reset Time.timeScale to 1. Window actions work
 * through the MainMenuManager and GameWindowManager singletons and keep the top screen's context
 * when switching.
 */
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

#pragma warning disable 0618

public class MenuUtils : MonoBehaviour
{
	public bool Pause
	{
		get => Time.timeScale == 0.0f;
		// Pausing only takes effect in singleplayer; in multiplayer, setting true still leaves
		// timeScale at 1, so the getter then reports false.
		set => Time.timeScale = value && NetworkManager.IsSingleplayer ? 0 : 1;
	}

	public void StartNewGame()
	{
		// With a positive player limit and at least one configured mod, a new save is written to
		// the auto-save slot and loaded from it; otherwise the island scene is loaded directly.
		if (Settings.Current.Multiplayer.MaxPlayers > 0 && ModManager.Configuration.Mods.Count > 0)
		{
			var slot = SavedGame.GetAutoSaveSlot();
			SavedGame.SaveNewGame(slot, Path.GetFileNameWithoutExtension(GameConstants.IslandScenePath),
				Settings.Current, true);

			MainMenuVideo.SetEnabled(true);
			UiScreenManager<MainMenuManager>.Instance.gameObject.SetActive(true);

			// Pops screens until only the bottom one remains before the saved slot loads.
			while (UiScreenManager<MainMenuManager>.Instance.ScreenStack.Count > 1)
			{
				UiScreenManager<MainMenuManager>.Instance.CloseTop();
			}

			slot.Load(true, true);
		}
		else
		{
			LoadScene(GameConstants.IslandScenePath);
		}
	}

	public void LoadScene(string sceneName)
	{
		if (Application.isPlaying)
		{
			LoadingScreen.Show(sceneName);
		}
	}

	public void LoadSceneWithoutProgress(string sceneName)
	{
		if (Application.isPlaying)
		{
			SceneManager.LoadSceneAsync(sceneName);
			Time.timeScale = 1.0f;
		}
	}

	public void SaveAndExit()
	{
		// Only an active server writes the auto-save before leaving.
		if (NetworkServer.active)
		{
			SavedGame.AutoSave();
		}

		ReturnToMainMenu();
	}

	public void ReturnToMainMenu()
	{
		if (Application.isPlaying)
		{
			SceneManager.LoadSceneAsync(GameConstants.EffectiveMenuScenePath);
			Time.timeScale = 1.0f;
		}
	}

	public void OpenMainMenu(UiScreen mainMenuScreen)
	{
		var instance = UiScreenManager<MainMenuManager>.Instance;
		instance.CloseAll();
		instance.Open(mainMenuScreen);
	}

	public void OpenURL(string url)
	{
		Application.OpenURL(url);
	}

	public void OpenUrlOverlay(string url)
	{
		// Falls back to Application.OpenURL when Steam is not initialized or its overlay is
		// disabled.
		if (Steam.IsInitialized && SteamUtils.IsOverlayEnabled())
		{
			SteamFriends.ActivateGameOverlayToWebPage(url);
		}
		else
		{
			this.OpenURL(url);
		}
	}

	public void ActivatePrefabSingleton(GameObject prefab)
	{
		PrefabSingletonCache.Instance.GetPrefabInstance(prefab).SetActive(true);
	}

	public void SwitchGameWindow(string newWindow)
	{
		// An unknown name only logs an error; a found window opens on top with the current top
		// screen's context.
		var window = GameWindows.Get(newWindow);
		if (window != null)
		{
			UiScreenManager<GameWindowManager>.Instance.Open(
				window,
				UiScreenManager<GameWindowManager>.Instance.TopScreenContext);
		}
		else
		{
			Debug.LogError("Window " + newWindow + " not found");
		}
	}

	public void OpenInventoryWindow()
	{
		// If inventory window is opened, then close it
		if (!UiScreenManager<GameWindowManager>.Instance.Close(GameWindows.Inventory))
		{
			// Closing all screens and opening inventory with same context
			var context = UiScreenManager<GameWindowManager>.Instance.TopScreenContext;
			UiScreenManager<GameWindowManager>.Instance.CloseAll();
			// If the earlier top screen's context has a DefaultInventoryWindow, that window opens
			// with the context; otherwise the generic inventory opens with no context.
			if (context.TryGetComponentSafe(out DefaultInventoryWindow defaultInventory))
			{
				UiScreenManager<GameWindowManager>.Instance.Open(defaultInventory.Window, context);
			}
			else
			{
				UiScreenManager<GameWindowManager>.Instance.Open(GameWindows.Inventory, null);
			}
		}
	}

	public void RunHelpCommand(string command)
	{
		Help.RunCommandServer(command);
	}

	public void Toggle(GameObject obj)
	{
		obj.SetActive(!obj.activeSelf);
	}

	public void ExitGame()
	{
		if (Application.isPlaying)
		{
			Application.Quit();
		}
	}
}
